/*
 * Models an outdoor gas installation: it computes how much gas escapes in an accident, how far a
 * flammable cloud spreads, the resulting outdoor fire-hazard category and the electrical zone
 * class, and writes each step as Russian LaTeX report text. UpdateCategory drives the calculation
 * for a computed category by calling Calc_m, Calc_R and then Calc_dP, in that order. Calc_m stores
 * _msum and _m, which Calc_R and m_vapor read. Enabled inflow and outflow gas pipelines among the
 * children add their contents to the released volume.
 */
using LaTeX;
using System.Linq;
using System.Collections.Generic;
using telrara.Objects;
using categories.Objects.Properties;
using categories.BaseClasses;
using System;

namespace categories.Objects
{
	internal class COutdoorInstallationGas : COutdoorInstallationVapor, ITechApparateGas
	{
		/// <summary>
		/// Adds the pressure and the hidden intermediate-volume and density properties after the
		/// base ones, then applies visibility rules.
		/// </summary>
		public override void initialize()
		{
			base.initialize();

			/// стандартные свойства
			int order = _properties.Count;
			/// свойства по умолчанию
			{
				// Absolute pressure in kPa, backed by _P (default 1300). The 101 minimum keeps it
				// at or above atmospheric pressure.
				CDoubleProperty property = new CDoubleProperty("P", this, (CProperty<double>.GetValueHandler)null, (CProperty<double>.SetValueHandler)null, "_P", (CProperty<double>.ValidateValueHandler)null, (CProperty<double>.PropertyStateHandler)null)
				{
					DisplayName = categories.Properties.Resources.PressureWithAtm,
					ToolTip = categories.Properties.Resources.FullPressureToolTip,
					Category = "01_Calc",
					Order = (++order) * 10,
					Format = "0.#",
					MeasureUnit = telrara.Properties.Resources.mukPa,
					m_MinValue = 101d,
					isAffectsTheResult = true,
					isInReport = true,
				};
				addProperty(property);

				getProperty("t").DisplayName = categories.Properties.Resources.GasTemperature;
				getProperty("T_by_atm").ToolTip = categories.Properties.Resources.GasT_by_atm;
			}

			// These hidden properties back the names passed to StrF in the report sentences, so
			// renaming a property or its field breaks that text.
			CDoubleProperty Vapp = new CDoubleProperty("Vapp", this, (CProperty<double>.GetValueHandler)null, (CProperty<double>.SetValueHandler)null, "_Vapp", (CProperty<double>.ValidateValueHandler)null, (CProperty<double>.PropertyStateHandler)null)
			{
				DisplayName = "Va",
				isInReport = true,
				Format = "0.###",
				MeasureUnit = telrara.Properties.Resources.muM3,
				IsVisible = false,
			};
			addProperty(Vapp);

			CDoubleProperty V1t = new CDoubleProperty("V1t", this, (CProperty<double>.GetValueHandler)null, (CProperty<double>.SetValueHandler)null, "_V1t", (CProperty<double>.ValidateValueHandler)null, (CProperty<double>.PropertyStateHandler)null)
			{
				DisplayName = "V1t",
				isInReport = true,
				Format = "0.###",
				MeasureUnit = telrara.Properties.Resources.muM3,
				IsVisible = false,
			};
			addProperty(V1t);

			CDoubleProperty V2t = new CDoubleProperty("V2t", this, (CProperty<double>.GetValueHandler)null, (CProperty<double>.SetValueHandler)null, "_V2t", (CProperty<double>.ValidateValueHandler)null, (CProperty<double>.PropertyStateHandler)null)
			{
				DisplayName = "V2t",
				isInReport = true,
				Format = "0.###",
				MeasureUnit = telrara.Properties.Resources.muM3,
				IsVisible = false,
			};
			addProperty(V2t);

			CDoubleProperty Vsum = new CDoubleProperty("Vsum", this, (CProperty<double>.GetValueHandler)null, (CProperty<double>.SetValueHandler)null, "_Vsum", (CProperty<double>.ValidateValueHandler)null, (CProperty<double>.PropertyStateHandler)null)
			{
				DisplayName = "Vsum",
				isInReport = true,
				Format = "0.###",
				MeasureUnit = telrara.Properties.Resources.muM3,
				IsVisible = false,
			};
			addProperty(Vsum);

			CDoubleProperty ro_by_tapp = new CDoubleProperty("ro_by_tapp", this, (CProperty<double>.GetValueHandler)null, (CProperty<double>.SetValueHandler)null, "_ro_by_tapp", (CProperty<double>.ValidateValueHandler)null, (CProperty<double>.PropertyStateHandler)null)
			{
				DisplayName = "ro_by_tapp",
				Format = "0.###",
				MeasureUnit = telrara.Properties.Resources.muKgPerM3,
				IsVisible = false,
				isInReport = true
			};
			addProperty(ro_by_tapp);

			CDoubleProperty ro_by_tatm = new CDoubleProperty("ro_by_tatm", this, (CProperty<double>.GetValueHandler)null, (CProperty<double>.SetValueHandler)null, "_ro_by_tatm", (CProperty<double>.ValidateValueHandler)null, (CProperty<double>.PropertyStateHandler)null)
			{
				DisplayName = "ro_by_tatm",
				Format = "0.###",
				MeasureUnit = telrara.Properties.Resources.muKgPerM3,
				IsVisible = false,
				isInReport = true
			};
			addProperty(ro_by_tatm);

			UpdatePropertiesCondition();
		}

		public override string getDefaultName()
		{
			return categories.Properties.Resources.OutdoorInstallationGas;
		}

		public CGas Gas
		{
			get
			{
				return Substance as CGas;
			}
		}

		/// <summary>
		/// Picks the alphabetically first gas known to the model's substance manager; returns false
		/// and leaves Substance unchanged when there is none.
		/// </summary>
		public override bool TrySelectSubstanceFromExisting()
		{
			IGas gas = _model.getFirstObject<ISubstanceManager>().getChildsCast<IGas>()
				.OrderBy(x => x.SubstanceName).FirstOrDefault();
			if (gas != null)
			{
				Substance = gas;
				return true;
			}
			return false;
		}

		/// <summary>
		/// A computed (ocUnknown) category shows the "Ex" image once report text exists
		/// (_latexCategory is non-empty), and the plain image before any calculation.
		/// </summary>
		public virtual string ImageName
		{
			get
			{
				switch (Category)
				{
					case TOutdoorCategory.ocA:
						return "ocA.png";

					case TOutdoorCategory.ocB:
						return "ocB.png";

					case TOutdoorCategory.ocV:
						return "ocV.png";

					case TOutdoorCategory.ocG:
						return "ocG.png";

					case TOutdoorCategory.ocD:
						return "ocD.png";

					case TOutdoorCategory.ocUnknown:
						{
							if (_latexCategory.Length > 0)
							{
								return "OutdoorInstallationGasEx.png";
							}
							return "OutdoorInstallationGas.png";
						}
				}
				return "OutdoorInstallationGas.png";
			}
		}

		public double P
		{
			get
			{
				return _P;
			}
			set
			{
				setPropertyValue("P", value);
			}
		}
		/// <summary>
		/// Inputs and results shared by Calc_m and Calc_R. Volumes are in m³ and densities in
		/// kg/m³.
		/// </summary>
		protected double _P = 1300;
		protected double _Vapp = 0;
		protected double _V1t = 0;
		protected double _V2t = 0;
		protected double _Vsum = 0;
		protected double _ro_by_tapp = 0;
		protected double _ro_by_tatm = 0;

		/// <summary>
		/// Exposes the released mass that Calc_m stores in _m.
		/// </summary>
		protected override double m_vapor
		{
			get
			{
				return _m;
			}
		}

		/// <summary>
		/// Fills _Vapp, _V1t, _V2t, _Vsum, _ro_by_tapp, _m and _msum, and writes the matching
		/// report paragraphs and the pipeline table.
		/// </summary>
		private void Calc_m()
		{
			var pipesIn = this.getChildsCast<CInPipelineGas>().Where(c => c.IsEnabled).ToList();
			var pipesOut = this.getChildsCast<IOutPipelineGas>().Where(c => c.IsEnabled).ToList();

			_latexCategory.AddParagraph(@"\textbf{Определение массы газа, вышедшего из аппарата при аварии}");

			if (pipesIn.Any() || pipesOut.Any())
				_latexCategory.AddParagraph($"Происходит авария аппарата «{Name.ToLatexValidString()}». Все содержимое аппарата поступает в окружающее пространство, происходит одновременно утечка газа из трубопроводов, питающих аппарат по прямому и обратному потокам.");
			else
				_latexCategory.AddParagraph($"Происходит авария аппарата «{Name.ToLatexValidString()}». Все содержимое аппарата поступает в окружающее пространство.");

			// Converts the apparatus volume to atmospheric conditions: P = 1300 kPa and V = 2 m³
			// give 0.01·1300·2 = 26 m³.
			_Vapp = 0.01 * P * V;
			_latexCategory.AddParagraph($@"Объём газа, вышедшего из аппарата, определяется по формуле $V_a=0{{,}}01PV$ и составляет ${this.StrF("Vapp")}$.");
			foreach (var p in pipesIn)
			{
				// Only pipes whose flow is set to calculated recompute q, and they add that
				// derivation to the same report.
				if (p.QValueOption == PropertyValueOption.Calculated)
				{
					p.CalculateQ(_latexCategory);
				}
			}
			// Flow before shut-off is the sum of q·SwitchOffTime over enabled inflow pipes: q =
			// 0.5 m³/s and 120 s give 60 m³. DefaultIfEmpty(0) yields 0 when there are no such
			// pipes.
			_V1t = pipesIn.Select(p => p.q * SwitchOffTime).DefaultIfEmpty(0).Sum();
			if (pipesIn.Count + pipesOut.Count > 0)
			{
				var headers = new List<string>(new string[] { "Трубопровод", "Внутренний диаметр, м", "Длина, м", "Объем, м³", "Абс. давление газа, кПа" });
				// The flow column exists only when there are inflow pipes. Outflow rows then get a
				// dash so every row matches the header count.
				if (pipesIn.Count > 0)
					headers.Add("Расход, м³/с");
				using (var table = _latexCategory.NewTable("Характеристики трубопроводов:", headers.Count))
				{
					table.AddRow(headers);
					foreach (CInPipelineGas p in pipesIn)
					{
						table.AddRow(p.Name.ToLatexValidString(), "$" + p.Str("d") + "$", "$" + p.Str("L") + "$", "$" + p.V.ToString("0.####").ToLatexEquationString() + "$", "$" + p.Str("P") + "$", "$" + p.Str("q") + "$");
					}
					foreach (IOutPipelineGas p in pipesOut)
					{
						List<string> row = new List<string>(new string[] { p.Name.ToLatexValidString(), "$" + p.Str("d") + "$", "$" + p.Str("L") + "$", "$" + p.V.ToString("0.####").ToLatexEquationString() + "$", "$" + p.Str("P") + "$" });
						if (pipesIn.Count > 0)
							row.Add("–");
						table.AddRow(row);
					}
				}
			}
			if (_V1t > 0)
			{
				_latexCategory.AddParagraph($@"Объём газа, вышедшего до отключения трубопроводов, определяется по формуле $V_{{1т}} = \sum qT$ и составляет ${this.StrF("V1t")}$.");
			}

			// Gas left in the pipes after shut-off is 0.01·P·V summed over both enabled inflow and
			// enabled outflow pipes, each using its own pressure.
			_V2t = pipesIn.Select(p => 0.01 * p.P * p.V).DefaultIfEmpty(0).Sum() + pipesOut.Select(p => 0.01 * p.P * p.V).DefaultIfEmpty(0).Sum();
			if (_V2t > 0)
			{
				_latexCategory.AddParagraph($@"Объём газа, вышедшего после отключения трубопроводов, определяется по формуле $V_{{2т}} = 0{{,}}01 \pi P \sum \left( r^2 \cdot L \right)$ и составляет ${this.StrF("V2t")}$.");
			}

			_Vsum = _Vapp + _V1t + _V2t;
			if (_V1t > 0 || _V2t > 0)
			{
				_latexCategory.AddParagraph($@"Таким образом, суммарный объём газа, вышедшего в окружающее пространство, составляет ${this.StrF("Vsum")}$.");
			}

			// Density is taken at the installation temperature t. The released mass is the total
			// volume times that density, and it is stored in both _m and _msum.
			_ro_by_tapp = Gas.getRo(t);
			_msum = _m = _Vsum * _ro_by_tapp;

			_latexCategory.AddParagraph($@"При плотности газа, равной ${"\\rho_{" + this.Str("t") + "}"} = {this.StrF("ro_by_tapp")}$, масса вышедшего газа составляет ${this.StrF("msum_without_vent")}$.");
		}

		/// <summary>
		/// This gas model fixes the Ef value at zero. UpdatePropertiesCondition hides its
		/// properties for computed categories.
		/// </summary>
		public override void Calc_Ef()
		{
			_Ef = 0;
		}

		/// <summary>
		/// Needs _msum from Calc_m. The density here is taken at the design air temperature Tatm,
		/// not the gas temperature.
		/// </summary>
		protected void Calc_R()
		{
			_ro_by_tatm = Gas.getRo(Tatm);
			// For example, m/(ρ·C) = 1000 gives 7.8·1000^0.333 ≈ 77.8 m. Any result below 0.3 m is
			// raised to 0.3.
			_R = 7.8 * Math.Pow(_msum / _ro_by_tatm / Gas.Clow, 0.333);
			if (_R < 0.3)
				_R = 0.3;

			_latexCategory.AddParagraph(@"\textbf{Расчёт горизонтальных размеров зоны, ограничивающей область концентраций, превышающих нижний концентрационный предел распространения пламени}");
			_latexCategory.AddParagraph(@"Горизонтальные размеры зоны, ограничивающей область концентраций, превышающих нижний концентрационный предел распространения пламени для горючих газов определяется по формуле (но не менее 0,3 м):");
			_latexCategory.AddEquation("R_{НКПР} = 7{,}8 \\left( \\frac{m_г}{\\rho_г C_{НКПР}} \\right)^{0,333} = " + this.StrF("R") + ",");
			_latexCategory.AddParagraph("где:");
			using (var table = _latexCategory.NewTable("", new double[] { 0.1, 0.7, 0.2 }))
			{
				table.AddRow("$m_г$~–", "масса поступивших в открытое пространство горючих газов", "$" + this.StrF("msum_without_vent") + "$");
				table.AddRow(@"$\rho_г$~–", "плотность газа при расчётной температуре (" + "$" + this.StrF("Tatm") + "$" + ") и атмосферном давлении (101~кПа)", "$" + this.StrF("ro_by_tatm") + "$");
				table.AddRow("$C_{{НКПР}}$~–", "нижний концентрационный предел распространения пламени газа", "$" + Gas.Str("Clow") + "$~\\%~об.");
			}
		}

		/// <summary>
		/// The liquefied-gas subclass skips these rules. For other gases, a computed category hides
		/// the Ef inputs. The base class runs last in every case.
		/// </summary>
		public override void UpdatePropertiesCondition(bool bWithChilds = false)
		{
			if (!(this is COutdoorInstallationLiquefiedGas))
			{
				HidePropertiesIfUserDefinedCategory();
				if (CategoryByUser == TOutdoorCategory.ocUnknown)
				{
					getProperty("CalcEfMethod").IsVisible = false;
					getProperty("Ef").IsVisible = false;
				}
			}
			base.UpdatePropertiesCondition(bWithChilds);
		}

		/// <summary>
		/// A user-fixed ocG or ocD only writes its stock paragraph. ocUnknown runs the full
		/// calculation. Any other user value adds no text here. Custom charts are appended in all
		/// cases.
		/// </summary>
		public override void UpdateCategory()
		{
			switch (CategoryByUser)
			{
				case TOutdoorCategory.ocUnknown:
					Calc_m();
					Calc_R();
					Calc_dP();
					// ΔP above 5 or R above 30 gives category A. Otherwise fuel use decides
					// between G and D. For example, ΔP = 3 and R = 77.8 gives A, while ΔP = 3 and
					// R = 12 gives D for a non-fuel gas.
					Category = _dP > 5 || _R > 30 ? TOutdoorCategory.ocA : IsUsedAsFuel ? TOutdoorCategory.ocG : TOutdoorCategory.ocD;
					_latexCategory.AddParagraph(categories.Properties.Resources.OutdoorCriteria1);
					_latexCategory.AddParagraph(categories.Properties.Resources.OutdoorCriteria2);
					_latexCategory.AddParagraph(categories.Properties.Resources.OutdoorCriteria3);
					_latexCategory.AddParagraph($@"Для наружной установки «{Name.ToLatexValidString()}» определены значения следующих опасных факторов пожара:");
					using (var table = _latexCategory.NewTable("", 0.15, 0.75, 0.1))
					{
						// Each row shows a hazard value, its criterion text, and whether that
						// value exceeds its threshold.
						table.AddRow(@"$\Delta P = " + this.StrF("dP") + "$", categories.Properties.Resources.dP_criteria, _dP > 5 ? telrara.Properties.Resources.Yes : telrara.Properties.Resources.No);
						table.AddRow(@"$R_{НКПР} = " + this.StrF("R") + "$", categories.Properties.Resources.R_criteria, _R > 30 ? telrara.Properties.Resources.Yes : telrara.Properties.Resources.No);
					}
					if (Category == TOutdoorCategory.ocG)
					{
						_latexCategory.AddParagraph(categories.Properties.Resources.OutdoorIsG);
					}
					else
					{
						_latexCategory.AddParagraph($"В соответствии с вышеприведёнными критериями и п.~7.3 СП~12.13130.2009 рассматриваемая установка относится к категории {Category.ToLocalizedString()}.");
					}
					break;
				case TOutdoorCategory.ocG:
					_latexCategory.AddParagraph(categories.Properties.Resources.OutdoorIsG);
					break;
				case TOutdoorCategory.ocD:
					_latexCategory.AddParagraph(categories.Properties.Resources.OutdoorIsD);
					break;
			}

			AddCustomChartsToReport();
		}

		/// <summary>
		/// Reads Category, so it relies on UpdateCategory having run first. Categories D and G, or
		/// fuel use, give no zone class and return early. Otherwise the substance name decides
		/// between the two outdoor classes.
		/// </summary>
		public override void UpdateClassPUE()
		{
			_latexClassPUE.AddSection("Определение класса зоны наружной установки по ПУЭ");
			if (Category == TOutdoorCategory.ocD || Category == TOutdoorCategory.ocG || IsUsedAsFuel)
			{
				ClassPUE = TClassPUE.cpNone;
				_latexClassPUE.AddParagraph(categories.Properties.Resources.ClassPUE_None);
				return;
			}
			// The substance name is lower-cased before the comparison, so a difference only in
			// letter case still matches.
			if (Substance.SubstanceName.ToLower() == "аммиак")
			{
				ClassPUE = TClassPUE.cpV1b_Outdoor_Ammiak;
				_latexClassPUE.AddParagraph(categories.Properties.Resources.ClassPUE_V1b_Outdoor_Ammiak);
			}
			else
			{
				ClassPUE = TClassPUE.cpV1g;
				_latexClassPUE.AddParagraph(categories.Properties.Resources.ClassPUE_V1g);
			}
		}
	}
}
