/*
 * Models an outdoor installation holding liquefied combustible gas and assigns it an outdoor
 * fire-hazard category, writing each calculation step into a LaTeX report. UpdateCategory drives
 * the work: Calc_m finds the gas and liquid masses released from the apparatus and its enabled
 * pipelines, and Calc_m_vapor turns the spill into an evaporated mass and the total _msum. Calc_R
 * and Calc_dP then run, and if their results fall below the thresholds, Calc_QBurning and Calc_Ef
 * rate the pool fire over the spill area. initialize registers the editable inputs and the hidden
 * intermediate results, which the report formats by property name through Str and StrF.
 */
using System;
using System.Collections.Generic;
using telrara.Model;
using telrara.Buses;
using telrara.Objects;
using categories.Objects;
using categories.BaseClasses;
using LaTeX;
using categories.Properties;
using System.Linq.Expressions;
using System.Linq;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;

namespace categories.Objects
{
    /// <summary>
    /// Наружная установка со сжиженным горючим газом
    /// </summary>
    internal class COutdoorInstallationLiquefiedGas : COutdoorInstallationGas,
        ITechApparateLiquefiedGas
    {
        /// <summary>
        /// Percentage of the apparatus volume taken by the liquid phase. Calc_m uses it to split V
        /// between vapour and liquid, so it must stay within the 1–100 range set on its property.
        /// </summary>
        protected double _LiquidVolumeRate;
        #region Параметры расчёта
        private double _Vgas;		/// <summary> Объём газообразного горючего газа, поступившего в окружающее пространство, [м3] </summary>
        private double _mgas;		/// <summary> Масса газообразного горючего газа, [кг] </summary>
        private double _EvaporationSquare;	/// <summary> Площадь испарения, [м2] </summary>
        private double _m_vapor_Tkip;	/// <summary> Масса перегретого сжиженного горючего газа, поступившего в окружающее пространство с учетом ограничений, накладываемых процессом испарения, [кг] </summary>
        private double _m3600;		/// <summary> Общая масса испарившегося сжиженного горючего газа, поступившего в окружающее пространство из аппарата и трубопроводов за время испарения, [кг] </summary>
        private double _t2;		/// <summary> Температура испаренного СУГ [град.С]) </summary>
        private double _m_vapor;	/// <summary> Общая масса испарившегося сжиженного горючего газа, поступившего в окружающее пространство из аппарата и трубопроводов с учетом ограничений, накладываемых процессом испарения, [кг] </summary>
        private double _Cp; 	/// <summary> Удельная массовая изобарная теплоёмкость СУГ при температуре испарения, [Дж/(кг*град.C)] </summary>
        private double _PanSquare;	/// <summary> Площадь зеркала испаряемой жидкости (обвалования), м2 </summary>
        private double _PanTemp;	/// <summary> Начальная температура материала, на поверхность которого испаряется СУГ, град. С </summary>
        private double _PanLambda;	/// <summary> Удельная теплопроводность материала, на поверхность которого испаряется СУГ, Вт/(м*град.С) </summary>
        private double _PanC;		/// <summary> Удельная массовая теплоемкость материала, на поверхность которого испаряется СУГ, Дж/(кг*град.С) </summary>
        private double _PanRo;		/// <summary> Плотность материала, на поверхность которого испаряется СУГ, кг/м3 </summary>
        private double _a;		/// <summary> Коэффициент температуропроводности материала, на поверхность которого испаряется СУГ, м2/с  </summary>
        private double _d;		/// <summary> Характерный размер пролива СУГ, м </summary>
        private double _Re;		/// <summary> Число Рейнольдса при обдувании зеркала разлива ветром </summary>
        private double _air_v;		/// <summary> Кинетическая вязкость воздуха, м2/с </summary>
        private double _air_lambda;	/// <summary> Удельная теплопроводность воздуха, Вт/(м*град.С) </summary>
        private double _U;		/// <summary> Скорость ветра вдоль зеркала разлива, м/с </summary>
        private bool _bCalcQFireSphere; /// <summary> Оценка интенсивности теплоизлучения при горении огненного шара </summary>
        #endregion

        /// <summary>
        /// Sets defaults before initialize builds the properties. _PanTemp takes the project's
        /// atmosphere temperature through the parameter bus, and the null-conditional chain falls
        /// back to 61 if the model or the settings object is missing.
        /// </summary>
        public COutdoorInstallationLiquefiedGas()
        {
            _LiquidVolumeRate = 80;
            _Cp = 2650;
            _PanSquare = 100;// м2
            _PanTemp = ParameterBus.getParameter<IModel>("Model")?.getFirstObject<CProjectSettings>()?.AtmosphereTemperature ?? 61; // конструктивный 120oС; противопожаром 61oС
            _PanLambda = 1.4;
            _PanC = 840;
            _PanRo = 2000;
            _U = 2;
            _T_by_atm = false;
            _t = -161.5;
            // Starts in liquefied-gas mode, so Calc_Ef reads the liquefied-gas table and
            // Calc_QBurning sets psi to 0.1 until the user picks another method.
            _CalcEfMethod = new KeyValuePair<string, int>(categories.Properties.Resources.ceSUG, (int)TCalcEfMethod.ceSUG);
        }

        /// <summary>
        /// Runs base.initialize first so inherited properties such as Tatm, V, Ef, t and
        /// CalcEfMethod exist, because later steps look them up by name for ordering and
        /// reconfiguration.
        /// </summary>
        public override void initialize()
        {
            base.initialize();
            // Removes the inherited switch; the constructor has already set _T_by_atm to false, so
            // the user enters the temperature t directly.
            removeProperty("T_by_atm");
            _P = 1700;
            // Starts the ordering counter at the current property count. Each ++i * 10 then gives
            // the next new property an order ten higher than the one before.
            int i = _properties.Count;
            CDoubleProperty U = new CDoubleProperty("U", this, nameof(_U)) { DisplayName = Resources.AirVelocity, Category = "01_Calc", Order = getProperty("Tatm").Order + 1, Format = "0.#", MeasureUnit = telrara.Properties.Resources.muMPerS, MinValue = 0, MaxValue = 100, isAffectsTheResult = true, isInReport = true };
            addProperty(U);
            // Stays hidden, so the liquid share is changed only through code or saved data, not in
            // the editor.
            CDoubleProperty szu = new CDoubleProperty("LiquidVolumeRate", this, nameof(_LiquidVolumeRate)) { DisplayName = Resources.LiquidVolumeRate, Category = "01_Calc", Order = getProperty("V").Order + 1, Format = "0.#", MeasureUnit = telrara.Properties.Resources.muPercent, MinValue = 1, MaxValue = 100, IsVisible = false, isAffectsTheResult = true };
            addProperty(szu);
            CDoubleProperty PanSquare = new CDoubleProperty("PanSquare", this, nameof(_PanSquare)) { DisplayName = Resources.PanSquare, Category = "02_Calc", Order = ++i * 10, Format = "0.#", MeasureUnit = telrara.Properties.Resources.muM2, MinValue = 1, isAffectsTheResult = true, isInReport = true };
            addProperty(PanSquare);
            CDoubleProperty PanTemp = new CDoubleProperty("PanTemp", this, nameof(_PanTemp)) { DisplayName = Resources.PanTemp, ToolTip = Resources.PanTempToolTip, Category = "02_Calc", Order = ++i * 10, Format = "0.#", MeasureUnit = telrara.Properties.Resources.muDegree, MinValue = -50, MaxValue = 100, isAffectsTheResult = true, isInReport = true };
            addProperty(PanTemp);
            CDoubleProperty PanRo = new CDoubleProperty("PanRo", this, nameof(_PanRo)) { DisplayName = Resources.PanRo, ToolTip = Resources.PanRoToolTip, Category = "02_Calc", Order = ++i * 10, Format = "0.#", MeasureUnit = telrara.Properties.Resources.muKgPerM3, MinValue = 1, isAffectsTheResult = true, isInReport = true };
            addProperty(PanRo);
            CDoubleProperty PanLambda = new CDoubleProperty("PanLambda", this, nameof(_PanLambda)) { DisplayName = Resources.PanLambda, ToolTip = Resources.PanLambdaToolTip, Category = "02_Calc", Order = ++i * 10, Format = "0.#", MeasureUnit = telrara.Properties.Resources.muWattPerMeterK, MinValue = 0, isAffectsTheResult = true, isInReport = true };
            addProperty(PanLambda);
            CDoubleProperty PanC = new CDoubleProperty("PanC", this, nameof(_PanC)) { DisplayName = Resources.PanC, ToolTip = Resources.PanCToolTip, Category = "02_Calc", Order = ++i * 10, Format = "0.#", MeasureUnit = telrara.Properties.Resources.muJPerKgK, MinValue = 0, isAffectsTheResult = true, isInReport = true };
            addProperty(PanC);
            CDoubleProperty Cp = new CDoubleProperty("Cp", this, nameof(_Cp)) { DisplayName = Resources.CpLiquefiedGas, ToolTip = Resources.CpLiquefiedGasToolTip, Category = "01_Calc", Order = ++i * 10, isInReport = true, Format = "0.#", MeasureUnit = telrara.Properties.Resources.muJPerKgK, MinValue = 200, MaxValue = 50000, isAffectsTheResult = true };
            addProperty(Cp);
            CBoolProperty bCalcQFireSphere = new CBoolProperty("bCalcQFireSphere", this, nameof(_bCalcQFireSphere)) { DisplayName = Resources.CalcQFireSphere, ToolTip = Resources.CalcQFireSphereToolTip, Category = "01_Calc", Order = ++i * 10, isAffectsTheResult = true };
            addProperty(bCalcQFireSphere);
            // Narrows the inherited method list to three choices: the two lookup tables and manual
            // input. Calc_Ef still has branches for oil and liquid, but this editor no longer
            // offers them.
            CComboBoxProperty cbCalcEfMethod = (getProperty("CalcEfMethod") as CComboBoxProperty);
            if (cbCalcEfMethod != null)
            {
                cbCalcEfMethod.Order = bCalcQFireSphere.Order + 1;
                cbCalcEfMethod.Items.Clear();
                cbCalcEfMethod.Items.Add(Resources.ceSPG, (int)TCalcEfMethod.ceSPG);
                cbCalcEfMethod.Items.Add(Resources.ceSUG, (int)TCalcEfMethod.ceSUG);
                cbCalcEfMethod.Items.Add(Resources.ceManual, (int)TCalcEfMethod.ceManual);
            }
            // The method selector and Ef both take the order just after the fire-sphere switch, so
            // both appear next to it.
            getProperty("Ef").Order = bCalcQFireSphere.Order + 1;
            _Ef = 100;
            // Assigned through the V property rather than the field, so it goes through the
            // inherited property machinery.
            V = 50;

            (getProperty("t") as CDoubleProperty).OnChange = new Action<object>(_ => { UpdatePropertiesCondition(); });

            // The hidden properties registered from here on hold intermediate results. They exist
            // so the report can format each value with its unit through Str and StrF calls that
            // use these names.
            CDoubleProperty Vgas = new CDoubleProperty("Vgas", this, nameof(_Vgas)) { Format = "0.##", MeasureUnit = telrara.Properties.Resources.muM3, IsVisible = false };
            addProperty(Vgas);
            CDoubleProperty mgas = new CDoubleProperty("mgas", this, nameof(_mgas)) { Format = "0.###", MeasureUnit = telrara.Properties.Resources.muKg, IsVisible = false };
            addProperty(mgas);
            CDoubleProperty EvaporationSquare = new CDoubleProperty("EvaporationSquare", this, nameof(_EvaporationSquare)) { Format = "0.#", MeasureUnit = telrara.Properties.Resources.muM2, IsVisible = false };
            addProperty(EvaporationSquare);
            CDoubleProperty t2 = new CDoubleProperty("t2", this, nameof(_t2)) { IsVisible = false, Format = "0.#", MeasureUnit = telrara.Properties.Resources.muDegree };
            addProperty(t2);
            CDoubleProperty m_vapor_Tkip = new CDoubleProperty("m_vapor_Tkip", this, nameof(_m_vapor_Tkip)) { Format = "0.###", MeasureUnit = telrara.Properties.Resources.muKg, IsVisible = false };
            addProperty(m_vapor_Tkip);
            CDoubleProperty m3600 = new CDoubleProperty("m3600", this, nameof(_m3600)) { Format = "0.###", MeasureUnit = telrara.Properties.Resources.muKg, IsVisible = false };
            addProperty(m3600);
            CDoubleProperty m_vapor = new CDoubleProperty("m_vapor", this, nameof(_m_vapor)) { Format = "0.###", MeasureUnit = telrara.Properties.Resources.muKg, IsVisible = false };
            addProperty(m_vapor);
            CDoubleProperty a = new CDoubleProperty("a", this, nameof(_a)) { Format = "e3", MeasureUnit = telrara.Properties.Resources.muM2PerSecond, IsVisible = false };
            addProperty(a);
            CDoubleProperty d = new CDoubleProperty("d", this, nameof(_d)) { Format = "0.##", MeasureUnit = telrara.Properties.Resources.muMeter, IsVisible = false };
            addProperty(d);
            CDoubleProperty Re = new CDoubleProperty("Re", this, nameof(_Re)) { Format = "e3", IsVisible = false };
            addProperty(Re);
            CDoubleProperty air_v = new CDoubleProperty("air_v", this, nameof(_air_v)) { Format = "e2", IsVisible = false };
            addProperty(air_v);
            CDoubleProperty air_lambda = new CDoubleProperty("air_lambda", this, nameof(_air_lambda)) { Format = "0.###", MeasureUnit = telrara.Properties.Resources.muWattPerMeterK, IsVisible = false };
            addProperty(air_lambda);
            CDoubleProperty qFireSquare = new CDoubleProperty("Ffire", this, nameof(_Ffire)) { IsVisible = false, Format = "0.#", MeasureUnit = telrara.Properties.Resources.muM2 };
            addProperty(qFireSquare);
            // Called once every property exists, because it looks up Ef and Cp by name.
            UpdatePropertiesCondition();
        }

        public override string getDefaultName()
        {
            return Resources.OutdoorInstallationLiquefiedGas;
        }

        /// <summary>
        /// Picks the icon from the computed Category. While the category is unknown, a non-empty
        /// report means a calculation has run, and that selects the alternative image.
        /// </summary>
        public override string ImageName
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
                        if (_latexCategory.Length > 0)
                            return "OutdoorInstallationLiquefiedGasEx.png";
                        else
                            return "OutdoorInstallationLiquefiedGas.png";
                    default:
                        return "OutdoorInstallationLiquefiedGas.png";
                }
            }
        }

        /// <summary>
        /// The getter reads the field directly. The setter goes through setPropertyValue, so writes
        /// pass through the property system rather than straight to _LiquidVolumeRate.
        /// </summary>
        public double LiquidVolumeRate
        {
            get
            {
                return  _LiquidVolumeRate;
            }

            set
            {
                setPropertyValue(nameof(LiquidVolumeRate), value);
            }
        }

        /// <summary>
        /// Категорирование
        /// Определение массы газа, вышедшего из аппарата при аварии
        /// </summary>
        private void Calc_m()
        {
            // Only enabled inlet and outlet pipelines count toward the released volume and the
            // pipeline table.
            var pipelines = getChildsCast<IInPipeline>().Where(c => c.IsEnabled).ToList();
            var outPipelines = getChildsCast<IOutPipeline>().Where(c => c.IsEnabled).ToList();

            _latexCategory.AddParagraph(@"\textbf{Определение массы газа, вышедшего из аппарата при аварии}");
            if (pipelines.Any() || outPipelines.Any())
                _latexCategory.AddParagraph($"Происходит авария аппарата «{Name.ToLatexValidString()}». Все содержимое аппарата поступает в окружающее пространство, происходит одновременно утечка газа из трубопроводов, питающих аппарат по прямому и обратному потокам.");
            else
                _latexCategory.AddParagraph($"Происходит авария аппарата «{Name.ToLatexValidString()}». Все содержимое аппарата поступает в окружающее пространство.");

            // The percentage is turned into the vapour fraction by (100 − rate) · 0.01. With the
            // defaults P = 1700, rate = 80 and V = 50, this gives 0.01 · 1700 · 0.2 · 50 = 170.
            _Vgas = 0.01 * P * (100 - LiquidVolumeRate) * 0.01 * V;
            _latexCategory.AddParagraph("Объём газообразного горючего газа, поступившего в окружающее пространство при аварии, определяется по формуле:");
            _latexCategory.AddEquation(@"V_г = 0{,}01 P (1 - \alpha) V = " + this.StrF("Vgas") + ",");
            _latexCategory.AddParagraph(@"где:");
            using (var table = _latexCategory.NewTable("", 0.1, 0.7, 0.2))
            {
                table.AddRow(@"$P$~–", "давление газа", @"$" + this.StrF("P") + "$");
                table.AddRow(@"$\alpha$~–", "доля жидкой фазы", @"$" + this.Str("LiquidVolumeRate") + @"$~\%");
                table.AddRow(@"$V$~–", "объём аппарата", @"$" + this.StrF("V") + @"$");
            }

            // The density at the installation temperature t is stored in _ro_by_tapp so the report
            // can print it by name on the next lines.
            _ro_by_tapp = Gas.getRo(t);
            _mgas = _Vgas * _ro_by_tapp;
            _latexCategory.AddParagraph(@"При плотности газа, равной $\rho_г = " + this.StrF("ro_by_tapp") + @"$, масса газообразного горючего газа составляет $m_г = " + this.StrF("mgas") + @"$.");

            // The liquid part of the apparatus volume; with V = 50 and a rate of 80 %, this gives
            // 40.
            _Vapp = V * LiquidVolumeRate * 0.01;
            _latexCategory.AddParagraph(@"Объём сжиженного газа, вышедшего из аппарата, определяется по формуле $V_{СУГ} = \alpha V$ и составляет $" + this.StrF("Vapp") + "$.");

            // The flow-rate column is added only when inlet pipelines exist. Outlet pipelines have
            // no flow, so their rows get a dash to keep the column count equal.
            if (pipelines.Count() + outPipelines.Count() > 0)
            {
                var fields = new List<string> { @"Трубопровод", @"Внутренний диаметр, м", @"Длина, м", @"Объем, м³" };
                if(pipelines.Count > 0)
                    fields.Add(@"Расход, м³/с");
                using (var table = _latexCategory.NewTable("Характеристики трубопроводов:", fields.Count))
                {
                    table.AddRow(fields);
                    foreach (var c in pipelines)
                    {
                        table.AddRow(
                            c.Name,
                            $"${c.Str("d")}$",
                            $"${c.Str("L")}$",
                            $"${c.V.ToString("0.####").ToLatexEquationString()}$",
                            $"${c.Str("q")}$"
                            );
                    }
                    foreach (var c in outPipelines)
                    {
                        var values = new List<string>
                        {
                            c.Name,
                            $"${c.Str("d")}$",
                            $"${c.Str("L")}$",
                            $"${c.V.ToString("0.####").ToLatexEquationString()}$",
                        };
                        if(pipelines.Count > 0)
                            values.Add(@"–");
                        table.AddRow(values);
                    }
                }
            }

            // Liquid that flows in through each enabled inlet pipeline until shut-off is q ·
            // SwitchOffTime, summed over the pipelines. With no enabled inlets the sum is 0, and
            // the report paragraph is skipped.
            _V1t = pipelines.Select(p => p.q * SwitchOffTime).DefaultIfEmpty(0).Sum();
            if (_V1t > 0)
            {
                _latexCategory.AddParagraph(@"Объём сжиженного газа, вышедшего до отключения трубопроводов, определяется по формуле $V_{1т} = \sum qT$ и составляет $" + this.StrF("V1t") + "$.");
            }

            // The liquid left in the pipelines after shut-off is the stored volume of every
            // enabled inlet and outlet pipeline.
            _V2t = pipelines.Select(p => p.V).DefaultIfEmpty(0).Sum() + outPipelines.Select(p => p.V).DefaultIfEmpty(0).Sum();
            if (_V2t > 0)
            {
                _latexCategory.AddParagraph(@"Объём сжиженного газа, вышедшего после отключения трубопроводов, определяется по формуле $V_{2т} = \pi \sum \left( r^2 \cdot L \right)$ и составляет $" + this.StrF("V2t") + "$.");
            }

            // Total released liquid volume. Calc_m_vapor uses it to size the spill, so Calc_m must
            // run first.
            _Vsum = _Vapp + _V1t + _V2t;
            if (_V1t > 0 || _V2t > 0)
            {
                _latexCategory.AddParagraph(@"Таким образом, суммарный объём сжиженного газа, вышедшего в окружающее пространство, составляет $" + this.StrF("Vsum") + "$.");
            }

            // Converts the total released liquid volume to mass with the liquid density. This mass
            // _m bounds both evaporation terms in Calc_m_vapor.
            _m = _Vsum * Gas.Ro_liquid;
            _latexCategory.AddParagraph(@"При плотности сжиженного газа, равной $\rho_{СУГ} = " + Gas.StrF("SUG_Ro_liquid") + @"$, масса сжиженного горючего газа составляет $" + this.StrF("m") + @"$.");
        }

        /// <summary>
        /// Определение массы испарившемся СУГ
        /// </summary>
        private void Calc_m_vapor()
        {
            // Clears the accumulators first. If the ground-evaporation branch is skipped, _m_vapor
            // then holds only the superheat part.
            _m_vapor = _msum = 0;
            // The spill area grows with the released liquid volume. On the next line it is cut to
            // the bund area, so with the default 100 m² pan any larger computed area becomes 100.
            _EvaporationSquare = _Vsum * 1000 * Gas.SpecificSquareRoomOut; // Справочное значение в зависимости от Массы вышедшего СУГ
            if (_PanSquare < _EvaporationSquare) // ограничение площадью обвалования
            {
                _EvaporationSquare = _PanSquare;
                _latexCategory.AddParagraph(@"Площадь разлива сжиженного газа ограничена площадью обвалования и составляет $" + this.StrF("EvaporationSquare") + @"$.");
            }
            else
            {
                _latexCategory.AddParagraph(@"Площадь разлива сжиженного газа составляет $" + this.StrF("EvaporationSquare") + @"$.");
            }

            _m_vapor_Tkip = 0;
            // Evaporation from the ground starts at the liquid temperature, unless the superheat
            // branch below lowers it to the boiling point.
            _t2 = t;

            if (t > Gas.Tkip)// дополнительная масса за счёт перегрева СУГ до температуры окружающей среды
            {
                // Superheated liquid flashes off. This part is capped at 80 % of the released
                // mass. For example, if the heat term gives 0.5 · m, the cap is not reached and
                // 0.5 · m flashes.
                _m_vapor_Tkip = Math.Min(0.8 * _m, 2 * _Cp * (t - Gas.Tkip) * _m / Gas.L_Jperkg);
                // After flashing, the remaining pool is taken to be at the boiling point, so the
                // ground-heat step below works from Tkip instead of t.
                _t2 = Gas.Tkip;

                _latexCategory.AddParagraph(@"Поскольку температура сжиженного газа ($" + this.StrF("t") + @"$) выше температуры его кипения ($" + Gas.StrF("SUG_Tkip") + @"$), масса испарившегося СУГ увеличивается на массу перегретого СУГ, определяемую по формуле (В.9):");
                _latexCategory.AddEquation(@"m_{пер.} = \min \left[ 0{,}8 m_п;\ \frac{2C_p(T_а - T_{кип.})}{L_{исп.}} m_п \right] = " + this.StrF("m_vapor_Tkip") + ",");
                _latexCategory.AddParagraph(@"где:");
                using (var table_ = _latexCategory.NewTable("", 0.1, 0.7, 0.2))
                {
                    table_.AddRow(@"$m_п$~–", "масса вышедшего сжиженного газа", @"$" + this.StrF("m") + "$");
                    table_.AddRow(@"$C_p$~–", "удельная теплоёмкость сжиженного газа при температуре перегрева", @"$" + this.StrF("Cp") + "$");
                    table_.AddRow(@"$T_а$~–", "температура сжиженного газа", @"$" + this.StrF("t") + "$");
                    table_.AddRow(@"$T_{{кип.}}$~–", "температура кипения сжиженного газа", @"$" + Gas.StrF("SUG_Tkip") + "$");
                    table_.AddRow(@"$L_{{исп.}}$~–", "удельная теплота испарения сжиженного газа при температуре перегрева", @"$" + Gas.StrF("SUG_L_Jperkg") + "$");
                }
            }

            // Ground evaporation is computed only when the surface is warmer than the pool.
            // Otherwise _m_vapor stays 0 and only the flashed mass counts.
            if (_PanTemp > _t2)
            {
                // Thermal diffusivity of the surface, λ/(C·ρ). The defaults give 1.4 / 840 / 2000
                // ≈ 8.3e-7 m²/s.
                _a = _PanLambda / _PanC / _PanRo;
                // The diameter of a circle with the spill's area; 100 m² gives about 11.28 m.
                _d = Math.Sqrt(4 * _EvaporationSquare / Math.PI);
                // The air properties are taken at the atmospheric temperature _Tatm, not at the
                // pool temperature.
                _air_v = CAir.v(_Tatm);
                _Re = _U * _d / _air_v;
                _air_lambda = CAir.lambda(_Tatm);
                // The mass evaporated over a fixed 3600 s. The conductive term 2λ·√(t/(πa)) and
                // the wind term 5.1·√Re·λair·t/d are added together, then multiplied by the
                // temperature difference, the spill area and M/L, with 0.001 converting units.
                _m3600 = 0.001 * Gas.M / Gas.L_Jpermol * (_PanTemp - _t2) * (2 * _PanLambda * Math.Sqrt(3600 / Math.PI / _a) + 5.1 * Math.Sqrt(_Re) * _air_lambda * 3600 / _d) * _EvaporationSquare;

                _latexCategory.AddParagraph(@"Масса испарившегося с площади пролива сжиженного газа определяется по формуле (В.11), исходя из интенсивности и времени испарения (но не более 3600 с):");
                _latexCategory.AddEquation(@"M_{СУГ}^{3600} = \frac{M}{L_{исп.} \cdot 1000} (T_0 - T_ж) \left( 2 \lambda_{тв} \sqrt{\frac{t}{\pi a}} + \frac{5{,}1 \sqrt{Re} \cdot \lambda_в t}{d} \right) \cdot F_и = " + this.StrF("m3600") + ",");
                _latexCategory.AddParagraph(@"где:");
                using (var table_ = _latexCategory.NewTable("", 0.1, 0.7, 0.2))
                {
                    table_.AddRow(@"$M$~–", "молярная масса СУГ", @"$" + Gas.StrF("Mmolar") + "$");
                    table_.AddRow(@"$L_{{исп.}}$~–", "мольная теплота испарения СУГ при начальной температуре", @"$" + Gas.StrF("SUG_L_Jpermol") + "$");
                    table_.AddRow(@"$T_0$~–", "начальная температура материала, на поверхность которого разливается СУГ", @"$" + this.StrF("PanTemp") + "$");
                    table_.AddRow(@"$T_ж$~–", "начальная температура СУГ", @"$" + this.StrF("t2") + "$");
                    table_.AddRow(@"$\lambda_{{тв}}$~–", "коэффициент теплопроводности материала, на поверхность которого разливается СУГ", @"$" + this.StrF("PanLambda") + "$");
                    table_.AddRow(@"$t$~–", "время испарения", @"$3600$~с");
                    table_.AddRow(@"$a$~–", "коэффициент температуропроводности материала, на поверхность которого разливается СУГ", @"$" + this.StrF("a") + "$");
                    table_.AddRow(@"$Re$~–", "число Рейнольдса", @"$" + this.StrF("Re") + "$");
                    table_.AddRow(@"$\lambda_в$~–", "коэффициент теплопроводности воздуха", @"$" + this.StrF("air_lambda") + "$");
                    table_.AddRow(@"$d$~–", "характерный размер пролива СУГ", @"$" + this.StrF("d") + "$");
                    table_.AddRow(@"$F_и$~–", "площадь испарения", @"$" + this.StrF("EvaporationSquare") + "$");
                }
                _latexCategory.AddParagraph(@"Коэффициент температуропроводности материала, на поверхность которого разливается СУГ, определяется по формуле:");
                _latexCategory.AddEquation(@"a = \frac{\lambda_{тв}}{C_{тв} \rho_{тв}} = " + this.StrF("a") + ",");
                _latexCategory.AddParagraph(@"где:");
                using (var table_ = _latexCategory.NewTable("", 0.1, 0.7, 0.2))
                {
                    table_.AddRow(@"$\lambda_{{тв}}$~–", "коэффициент теплопроводности материала, на поверхность которого разливается СУГ", @"$" + this.StrF("PanLambda") + "$");
                    table_.AddRow(@"$C_{{тв}}$~–", "теплоёмкость материала, на поверхность которого разливается СУГ", @"$" + this.StrF("PanC") + "$");
                    table_.AddRow(@"$\rho_{{тв}}$~–", "плотность материала, на поверхность которого разливается СУГ", @"$" + this.StrF("PanRo") + "$");
                }
                _latexCategory.AddParagraph(@"Число Рейнольдса определяется по формуле:");
                _latexCategory.AddEquation(@"Re = \frac{Ud}{\upsilon_в} = " + this.StrF("Re") + ",");
                _latexCategory.AddParagraph(@"где:");
                using (var table_ = _latexCategory.NewTable("", 0.1, 0.7, 0.2))
                {
                    table_.AddRow(@"$U$~–", "скорость воздушного потока", @"$" + this.StrF("U") + "$");
                    table_.AddRow(@"$d$~–", "характерный размер пролива СУГ", @"$" + this.StrF("d") + "$");
                    table_.AddRow(@"$\upsilon_в$~–", "кинематическая вязкость воздуха", @"$" + this.StrF("air_v") + "$");
                }
                _latexCategory.AddParagraph(@"Характерный размер пролива СУГ определяется по формуле:");
                _latexCategory.AddEquation(@"d = \sqrt{\frac{4 F_и}{\pi}} = " + this.StrF("d") + ",");
                _latexCategory.AddParagraph(@"где: $F_и = " + this.StrF("EvaporationSquare") + @"$ -- площадь испарения.");

                // Caps ground evaporation by the liquid left after flashing, so the total after
                // the next addition never exceeds _m. For example, with m = 1000, flash = 300 and
                // m3600 = 900, the cap gives 700, and the total becomes 1000.
                _m_vapor = Math.Min(_m3600, _m - _m_vapor_Tkip); // Ограничение массой перегретого СУГ полностью не подчиняется Р Ж ТБ 153-03-2007

                _latexCategory.AddParagraph(@"При этом, масса испарившегося СУГ не может превышать массу СУГ, вышедшего в окружающее пространство из аппарата и трубопроводов");
            }

            _m_vapor += _m_vapor_Tkip;
            _latexCategory.AddParagraph(@"Таким образом, масса испарившегося СУГ составляет $m_{СУГ} = "+this.StrF("m_vapor")+ "$.");
            
            // Adds the vapour released at once to the evaporated liquid. The report equation
            // prints the result under the name msum_without_vent.
            _msum = _mgas + _m_vapor;

            _latexCategory.AddParagraph(@"Общая масса газообразного и испарившегося с поверхности пролива СУГ составляет:");
            _latexCategory.AddEquation(@"m = m_г + m_{СУГ} = " + this.Str("mgas") + " + " + this.Str("m_vapor") + " = " + this.StrF("msum_without_vent") + ".");
        }


        /// <summary>
        /// Определение среднеповерхностной плотности теплового излучения пламени
        /// </summary>
        public override void Calc_Ef()
        {
            // The equivalent fire diameter comes from _Ffire, which UpdateCategory sets to the
            // spill area before Calc_QBurning; 100 m² gives about 11.28 m.
            _qDf = Math.Sqrt(4d * _Ffire / Math.PI);
            switch ((TCalcEfMethod)CalcEfMethod.Value)
            {
                case TCalcEfMethod.ceOil:
                    {
                        // Blends between 140 for small fires and 20 for large ones. At d = 11.28,
                        // a ≈ 0.258, which gives about 50.9.
                        double a = Math.Exp(-0.12 * _qDf);
                        _Ef = 140d * a + 20d * (1d - a);

                        break;
                    }
                case TCalcEfMethod.ceLiquid:
                    {
                        // Air density is 29 divided by the molar volume 22.413 corrected for
                        // temperature; at Tatm = 20 this is about 1.205.
                        _qRoatm = 29d / (22.413 * (1d + (0.00367 * Tatm)));
                        // Flame height grows with the fire diameter and with the burnout rate psi
                        // raised to the power 0.61.
                        _qHf = 42d * _qDf * Math.Pow(Substance.psi / _qRoatm / Math.Sqrt(9.81 * _qDf), 0.61);
                        // Emissive power drops as the ratio of flame height to diameter rises. psi
                        // and H come from the substance, and H is multiplied by 1000.
                        _Ef = 0.4 * Substance.psi * Substance.H * 1000 / (1 + 4 * _qHf / _qDf);
                        break;
                    }
                case TCalcEfMethod.ceSPG:
                    {
                        // Ef is taken from a five-point table indexed by diameter through
                        // Utils.interpolate. The manual method has no case here, so the user's _Ef
                        // is kept.
                        _Ef = Utils.interpolate(new double[] {10,20,30,40,50 }, new double[] {220, 180, 150, 130, 120 }, _qDf);
                        break;
                    }
                case TCalcEfMethod.ceSUG:
                    {
                        _Ef = Utils.interpolate(new double[] { 10, 20, 30, 40, 50 }, new double[] { 80, 63, 50, 43, 40 }, _qDf);
                        break;
                    }
            }
        }

        /// <summary>
        /// Sets the burnout rate psi on the shared Substance before the base fire calculation,
        /// which must therefore run after the switch. Other methods leave psi unchanged.
        /// </summary>
        protected override void Calc_QBurning()
        {
            switch ((TCalcEfMethod)CalcEfMethod.Value)
            {
                case TCalcEfMethod.ceSPG:
                    Substance.psi = 0.08;
                    break;
                case TCalcEfMethod.ceSUG:
                    Substance.psi = 0.1;
                    break;
            }
            base.Calc_QBurning();
        }

        /// <summary>
        /// Обновить условия некоторых свойств
        /// </summary>
        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            // With no gas assigned, the checks below would fail on Gas.Tkip, so visibility is left
            // as it is.
            if (Gas is null)
                return;
            HidePropertiesIfUserDefinedCategory();
            // These visibility rules apply only while the category is calculated. A category set
            // by the user is handled by HidePropertiesIfUserDefinedCategory.
            if (CategoryByUser == TOutdoorCategory.ocUnknown)
            {
                getProperty("Ef").IsVisible = ((TCalcEfMethod)CalcEfMethod.Value) == TCalcEfMethod.ceManual;
                // Cp matters only when the liquid is superheated, which is the same test as in
                // Calc_m_vapor. If the comparison throws, the helper returns true and Cp is shown.
                getProperty("Cp").IsVisible = Utils.ExpressionValueOrTrueIfException(() => t > Gas.Tkip);
            }
            base.UpdatePropertiesCondition(bWithChilds);
        }
        
        /// <summary>
        /// Only a calculated category or a user choice of G or D is handled. A user choice of A, B
        /// or V reaches the default branch and throws NotSupportedException.
        /// </summary>
        public override void UpdateCategory()
        {
            var category = CategoryByUser;
            switch (category)
            {
                case TOutdoorCategory.ocUnknown:
                    // The order matters: Calc_m fills _m, _mgas and _Vsum, Calc_m_vapor uses them
                    // and sets _msum and _EvaporationSquare, and only then do Calc_R and Calc_dP
                    // run.
                    Calc_m();
                    Calc_m_vapor();
                    Calc_R();
                    Calc_dP();
                    // Either explosion criterion alone gives category A. For example, dP = 3 with
                    // R = 35 is still A, and the fire calculations are skipped.
                    if (_dP > 5 || _R > 30)
                    {
                        Category = TOutdoorCategory.ocA;
                    }
                    else
                    {
                        // расчёт параметров огненного шара
                        _QFireSphere = 0;
                        if (_bCalcQFireSphere)
                            Calc_QFireSphere();
                        
                        // площадь проливки как площадь разлива СУГ на бетонной плите
                        _Ffire = _EvaporationSquare;
                        Calc_QBurning();
                        // Either heat flux above 4 gives V. Otherwise the installation is G when
                        // used as fuel, else D.
                        Category = (_QFireSphere > 4 || _QBurning > 4) ? TOutdoorCategory.ocV : (IsUsedAsFuel ? TOutdoorCategory.ocG : TOutdoorCategory.ocD);
                    }

                    _latexCategory.AddParagraph(Resources.OutdoorCriteria1);
                    _latexCategory.AddParagraph(Resources.OutdoorCriteria2);
                    _latexCategory.AddParagraph(Resources.OutdoorCriteria3);

                    _latexCategory.AddParagraph("Для наружной установки «" + Name.ToLatexValidString()
                        + "» определены значения следующих опасных факторов пожара:");

                    using (var table = _latexCategory.NewTable("", 0.15, 0.75, 0.1))
                    {
                        table.AddRow(
                            @"$\Delta P = " + this.StrF("dP") + "$",
                            Resources.dP_criteria,
                            _dP > 5 ? telrara.Properties.Resources.Yes : telrara.Properties.Resources.No);
                        table.AddRow(
                            @"$R_{НКПР} = " + this.StrF("R") + "$",
                            Resources.R_criteria,
                            _R > 30 ? telrara.Properties.Resources.Yes : telrara.Properties.Resources.No);
                        // The heat-flux rows are added only outside category A, because in the A
                        // branch _QBurning and _QFireSphere were not computed in this run.
                        if (Category != TOutdoorCategory.ocA)
                        {
                            table.AddRow(
                               @"$q = " + this.StrF("QBurning") + "$",
                               Resources.Q_criteria,
                               _QBurning > 4 ? telrara.Properties.Resources.Yes : telrara.Properties.Resources.No);
                            if(_bCalcQFireSphere)
                                table.AddRow(
                                   @"$q = " + this.StrF("QFireSphere") + "$",
                                   Resources.Q_criteria_firesphere,
                                   _QFireSphere > 4 ? telrara.Properties.Resources.Yes : telrara.Properties.Resources.No);
                        }
                    }

                    if (Category == TOutdoorCategory.ocG)
                        _latexCategory.AddParagraph(Resources.OutdoorIsG);
                    else
                        _latexCategory.AddParagraph("В соответствии с вышеприведёнными критериями и п.~7.3 СП~12.13130.2009 рассматриваемая установка относится к категории " + Category.ToLocalizedString() + ".");

                    break;
                case TOutdoorCategory.ocG:
                    _latexCategory.AddParagraph(Resources.OutdoorIsG);
                    break;
                case TOutdoorCategory.ocD:
                    _latexCategory.AddParagraph(Resources.OutdoorIsD);
                    break;
                default:
                    throw new NotSupportedException();
            }
            // Runs after every handled case. It is not reached when an unsupported user category
            // throws.
            AddCustomChartsToReport();
        }

        private void OnTemperatureChange(object c)
        {
            UpdatePropertiesCondition();
        }
    }
}
