/*
 * Abstract base for outdoor installations holding a gas or vapour. It adds volume, temperature and
 * shut-off inputs and two report calculations, both at a distance of 30: excess pressure from a
 * cloud explosion (Calc_dP) and heat flux from a fireball (Calc_QFireSphere). Both read _msum,
 * which must be filled before they run, store intermediate values in protected fields and write
 * equations into _latexCategory. The hidden properties added at the end of initialize bind those
 * fields to the names used by the StrF calls. SwitchOffMethodUpdate and UpdatePropertiesCondition
 * keep the shut-off method and time consistent.
 */
using telrara.Objects;
using categories.BaseClasses;
using categories.Properties;
using LaTeX;
using System.Collections.Generic;
using System.Linq;
using System;

namespace categories.Objects
{
    internal abstract class COutdoorInstallationVapor : COutdoorInstallation, ITechApparateVapor
    {
        /// <summary>
        /// Key 3 is the soNotDefined item, so no shut-off method is chosen until the user picks
        /// one.
        /// </summary>
        protected KeyValuePair<string, int> _SwitchOffMethod = new KeyValuePair<string, int>(Resources.soNotDefined, 3);
        protected double _SwitchOffTime = 300;

        protected double _V = 500;
        protected double _t = 20;
        protected bool _T_by_atm = true;


        protected double _R;
        protected double _dP;
        protected double _msum;
        protected double _m_;

        protected double _sphD;
        protected double _sphH;
        protected double _sphFq;
        protected double _sphTau;
        protected double _QFireSphere;


        protected abstract double m_vapor { get; }


        public override void initialize()
        {
            base.initialize();

            // Here the counter is incremented first and then multiplied by 10. With 12 existing
            // properties, V gets 130, T_by_atm 140 and t 150.
            int prpOrder = _properties.Count;


            var prpV = new CDoubleProperty(nameof(V), this, nameof(_V))
            {
                DisplayName = Resources.ApparateVolume,
                Category = "01_Calc",
                Order = ++prpOrder * 10,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muM3,
                MinValue = 0.0,
                isAffectsTheResult = true,
                isInReport = true
            };
            addProperty(prpV);


            var prpT_by_atm = new CBoolProperty("T_by_atm", this, nameof(_T_by_atm))
            {
                DisplayName = Resources.T_by_atm,
                Category = "01_Calc",
                Order = ++prpOrder * 10,
                isAffectsTheResult = true
            };
            // Toggling T_by_atm re-runs UpdatePropertiesCondition, which copies Tatm into t and
            // locks or unlocks t.
            prpT_by_atm.OnChange = _ => UpdatePropertiesCondition();
            addProperty(prpT_by_atm);


            var prpT = new CDoubleProperty(nameof(t), this, nameof(_t))
            {
                Category = "01_Calc",
                Order = ++prpOrder * 10,
                isInReport = true,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muDegree,
                MinValue = -272.0,
                MaxValue = 1000.0,
                isAffectsTheResult = true
            };
            addProperty(prpT);


            var prp_SwitchOffMethod = new CComboBoxProperty(nameof(SwitchOffMethod), this, nameof(_SwitchOffMethod))
            {
                DisplayName = Resources.SwitchOffMethod,
                Order = ++prpOrder * 10
            };
            // Item keys are compared directly with TSwitchOffMethod values in
            // SwitchOffMethodUpdate, SwitchOffTime and UpdatePropertiesCondition, so keys and enum
            // members must stay in step.
            prp_SwitchOffMethod.Items.Add(Resources.soNotDefined, 3);
            prp_SwitchOffMethod.Items.Add(Resources.soManual, 0);
            prp_SwitchOffMethod.Items.Add(Resources.soAutomatic120, 1);
            prp_SwitchOffMethod.Items.Add(Resources.soAutomaticX, 2);
            prp_SwitchOffMethod.Category = "02_Calc";
            prp_SwitchOffMethod.isAffectsTheResult = true;
            prp_SwitchOffMethod.OnChange = SwitchOffMethodUpdate;
            addProperty(prp_SwitchOffMethod);



            // Starts read-only; UpdatePropertiesCondition unlocks it only for soAutomaticX.
            var prp_SwitchOffTime = new CDoubleProperty(nameof(SwitchOffTime), this, nameof(_SwitchOffTime))
            {
                DisplayName = Resources.SwitchOffTime,
                Order = ++prpOrder * 10,
                IsReadOnly = true,
                Category = "02_Calc",
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muSeconds,
                MinValue = 0.0,
                isAffectsTheResult = true
            };
            addProperty(prp_SwitchOffTime);



            // The hidden properties below are never shown but are included in the report. They
            // expose the calculation fields under the names passed to StrF, and _msum is exposed
            // as msum_without_vent.
            var prp_msum_without_vent = new CDoubleProperty("msum_without_vent", this, nameof(_msum))
            {
                DisplayName = "msum_without_vent",
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKg,
                isInReport = true,
                IsVisible = false,
            };
            addProperty(prp_msum_without_vent);

            var prp_m_pr = new CDoubleProperty("m_", this, nameof(_m_))
            {
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKg,
                isInReport = true,
                IsVisible = false
            };
            addProperty(prp_m_pr);


            var prp_R = new CDoubleProperty("R", this, nameof(_R))
            {
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muMeter,
                isInReport = true,
                IsVisible = false
            };
            addProperty(prp_R);


            var prp_dP = new CDoubleProperty("dP", this, nameof(_dP))
            {
                Format = "0.##",
                MeasureUnit = telrara.Properties.Resources.mukPa,
                isInReport = true,
                IsVisible = false
            };
            addProperty(prp_dP);


            var prp_sphD = new CDoubleProperty("sphD", this, nameof(_sphD))
            {
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muMeter,
                isInReport = true,
                IsVisible = false
            };
            addProperty(prp_sphD);

            var prp_sphH = new CDoubleProperty("sphH", this, nameof(_sphH))
            {
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muMeter,
                isInReport = true,
                IsVisible = false
            };
            addProperty(prp_sphH);

            var prp_sphFq = new CDoubleProperty("sphFq", this, nameof(_sphFq))
            {
                Format = "0.###",
                isInReport = true,
                IsVisible = false
            };
            addProperty(prp_sphFq);

            var prp_sphTau = new CDoubleProperty("sphTau", this, nameof(_sphTau))
            {
                Format = "0.##",
                isInReport = true,
                IsVisible = false
            };
            addProperty(prp_sphTau);

            var prp_QFireSphere = new CDoubleProperty("QFireSphere", this, nameof(_QFireSphere))
            {
                Format = "0.##",
                MeasureUnit = telrara.Properties.Resources.mukVattPerM2,
                isInReport = true,
                IsVisible = false
            };
            addProperty(prp_QFireSphere);
        }


        public KeyValuePair<string, int> SwitchOffMethod
        {
            get => _SwitchOffMethod;
            set => setPropertyValue(nameof(SwitchOffMethod), value);
        }


        /// <summary>
        /// Called with the changed combo property. Manual shut-off sets the time to 300,
        /// automatic120 to 120 and automaticX to 3, a starting value the user can then edit;
        /// soNotDefined leaves the time unchanged. The condition update then refreshes the
        /// read-only and visible flags.
        /// </summary>
        protected void SwitchOffMethodUpdate(object obj)
        {
            var prp_SwitchOffTime = getProperty(nameof(SwitchOffTime));
            switch ((TSwitchOffMethod)((obj as CComboBoxProperty).getValue().Value))
            {
                case TSwitchOffMethod.soManual:
                    prp_SwitchOffTime.setValue(300);
                    break;

                case TSwitchOffMethod.soAutomatic120:
                    prp_SwitchOffTime.setValue(120);
                    break;

                case TSwitchOffMethod.soAutomaticX:
                    prp_SwitchOffTime.setValue(3);
                    break;
            }
            UpdatePropertiesCondition();
        }




        public double SwitchOffTime
        {
            get
            {
                // The time is mandatory only when inlet pipelines are attached. With any
                // IInPipeline child and an undefined method the getter throws
                // PropertyIsNotDefinedException; otherwise it returns the stored value, even when
                // the method is undefined.
                var pipes = getChildsCast<IInPipeline>();
                if (pipes.Any() && (SwitchOffMethod.Value == (int)TSwitchOffMethod.soNotDefined))
                {
                    throw new telrara.Exceptions.PropertyIsNotDefinedException(getProperty(nameof(SwitchOffMethod)));
                }
                else
                    return _SwitchOffTime;
            }
            set => setPropertyValue(nameof(SwitchOffTime), value);
        }
        public double V
        {
            get => _V;
            set => setPropertyValue(nameof(V), value);
        }
        public double t
        {
            get => _t;
            set => setPropertyValue(nameof(t), value);
        }
        public IVapor Vapor => Substance as IVapor;

        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            // A single-vapour substance gets its C property hidden; a null Substance fails the
            // type test and is skipped.
            if (Substance is ISingleVapor)
            {
                Substance.getProperty("C").IsVisible = false;
            }

            var prpT = getProperty(nameof(t));
            // With T_by_atm set, t is overwritten from Tatm on every call, so a value typed
            // earlier is lost.
            if (_T_by_atm)
            {
                prpT.setValue(Tatm);
                prpT.IsReadOnly = true;
            }
            else
            {
                prpT.IsReadOnly = false;
            }

            // The shut-off time is editable only for soAutomaticX and hidden while the method is
            // soNotDefined.
            getProperty(nameof(SwitchOffTime)).IsReadOnly = (SwitchOffMethod.Value != (int)TSwitchOffMethod.soAutomaticX);
            getProperty(nameof(SwitchOffTime)).IsVisible = (SwitchOffMethod.Value != (int)TSwitchOffMethod.soNotDefined);

            base.UpdatePropertiesCondition(bWithChilds);
        }


        /// <summary>
        /// Requires Substance to be an IVapor, because Vapor is an as-cast that is dereferenced for
        /// H.
        /// </summary>
        protected void Calc_dP()
        {
            _latexCategory.AddParagraph("\\textbf{Расчёт избыточного давления при сгорании газопаровоздушных смесей в открытом пространстве}");


            // Reduced mass is m_ = H·m·Z/Q0 with Z = 0.1 and Q0 = 4.52, as listed in the report
            // table below. For example, H = 45.2 and _msum = 10 give m_ = 10.
            _m_ = Vapor.H * _msum * 0.1 / 4.52;
            _latexCategory.AddParagraph("Приведённая масса газа или пара определяется по формуле:");
            _latexCategory.AddEquation("m_{пр} = \\frac{Q_{сг}}{Q_0} m Z = " + this.StrF("m_") + ",");
            _latexCategory.AddParagraph("где:");
            // Each row gives a symbol, its meaning and its value, in column widths 0.1, 0.7 and
            // 0.2.
            using (var tableMass = _latexCategory.NewTable("", new[] { 0.1, 0.7, 0.2 }))
            {
                tableMass.AddRow(new[] { "$Q_{{сг}}$~–", "удельная теплота сгорания газа или пара", "$" + Vapor.StrF("H") + "$" });
                tableMass.AddRow(new[] { "$Q_0$~–", "константа", "$4{,}52$~МДж/кг" });
                tableMass.AddRow(new[] { "$m$~–", "масса горючих газов (паров), поступивших в результате аварии в окружающее пространство", "$" + this.StrF("msum_without_vent") + "$" });
                tableMass.AddRow(new[] { "$Z$~–", "коэффициент участия горючих газов и паров в горении", "$0{,}1$" });
            }


            // The constants are P0 = 101 and r = 30, with r² = 900 and r³ = 27000 written out. m_
            // = 1 gives dP ≈ 101·(0.0267 + 0.0033 + 0.0002) ≈ 3.05, and m_ = 10 gives about 7.48.
            _dP = 101 * (0.8 * Math.Pow(_m_, 0.33) / 30.0 + 3 * Math.Pow(_m_, 0.66) / 900 + 5 * _m_ / 27000);
            _latexCategory.AddParagraph("Избыточное давление, развиваемое при сгорании газопаровоздушных смесей, определяется по формуле:");
            _latexCategory.AddEquation("\\Delta P = P_0 \\left( \\frac{0{,}8 m_{пр}^{0,33}}{r} + \\frac{3 m_{пр}^{0,66}}{r^2} + \\frac{5 m_{пр}}{r^3} \\right) = " + this.StrF("dP") + ",");
            _latexCategory.AddParagraph("где:");
            using (var tablePressure = _latexCategory.NewTable("", new[] { 0.1, 0.7, 0.2 }))
            {
                tablePressure.AddRow(new[] { "$P_0$~–", "атмосферное давление", "$101$~кПа" });
                tablePressure.AddRow(new[] { "$r$~–", "расстояние от геометрического центра газопаровоздушного облака", "$30$~м" });
            }
        }


        protected void Calc_QFireSphere()
        {
            // Fireball diameter from the released mass; _msum = 1000 gives about 51.0, so H ≈
            // 25.5.
            _sphD = 5.33 * Math.Pow(_msum, 0.327);
            _sphH = _sphD / 2.00;
            // The distance to the target is fixed at 30, the same value printed in the report.
            double _r = 30;
            // Because H is always half of D, the numerator is always 1. For D ≈ 51.0 this gives
            // 1/(4·(1 + 0.346)^1.5) ≈ 0.160.
            _sphFq = (_sphH / _sphD + 0.5) / (4 * Math.Pow(Math.Pow(_sphH / _sphD + 0.5, 2) + Math.Pow(_r / _sphD, 2), 1.5));
            // Transmittance uses the slant distance minus H, which matches D_s/2 in the report
            // formula. For H ≈ 25.5 this gives exp(-0.0007·13.9) ≈ 0.990.
            _sphTau = Math.Exp(-0.0007 * (Math.Sqrt(_r * _r + _sphH * _sphH) - _sphH));
            // 450 is the flame emissive power E_f printed in the report; the example gives q ≈
            // 450·0.160·0.990 ≈ 71.
            _QFireSphere = 450 * _sphFq * _sphTau;


            // The report is written after all values are computed, so the StrF calls below see the
            // fresh results.
            _latexCategory.AddParagraph("\\textbf{Расчёт интенсивности теплового излучения для «огненного шара»}");


            _latexCategory.AddParagraph("Интенсивность теплового излучения для «огненного шара» определяется по формуле (В.24):");
            _latexCategory.AddEquation("q = E_f F_q \\tau,");
            _latexCategory.AddParagraph("где: $E_f = 450$~" + telrara.Properties.Resources.mukVattPerM2 + " -- среднеповерхностная плотность теплового излучения пламени; $F_q$ -- угловой коэффициент облучённости; $\\tau$ -- коэффициент пропускания атмосферы.");

            _latexCategory.AddParagraph("Коэффициент пропускания атмосферы определяется по формуле (В.38):");
            _latexCategory.AddEquation("\\tau = \\exp \\left[ -7 \\cdot 10^{-4} \\left( \\sqrt{r^2 + H^2} - \\frac{D_s}{2} \\right) \\right] = " + this.StrF("sphTau") + ",");
            _latexCategory.AddParagraph("где:");
            using (var tableSphere = _latexCategory.NewTable("", new[] { 0.1, 0.7, 0.2 }))
            {
                tableSphere.AddRow(new[] { "$H$~–", "высота центра «огненного шара», $H = D_s⁄2$", "$" + this.StrF("sphH") + "$" });
                tableSphere.AddRow(new[] { "$D_s$~–", "эффективный диаметр «огненного шара»", "$" + this.StrF("sphD") + "$" });
                tableSphere.AddRow(new[] { "$r$~–", "расстояние от облучаемого объекта до точки на поверхности земли непосредственно под центром «огненного шара»", "$30$~м" });
            }

            _latexCategory.AddParagraph("Угловой коэффициент облучённости определяется по формуле (В.35):");
            _latexCategory.AddEquation("F_q = \\frac{H/D_s + 0{,}5}{4 \\left[ (H/D_s + 0{,}5)^2 + (r/D_s)^2 \\right]^{1{,}5}} = " + this.StrF("sphFq") + ".");

            _latexCategory.AddParagraph("Эффективный диаметр «огненного шара» определяется по формуле (В.36):");
            _latexCategory.AddEquation("D_s = 5{,}33 m^{0{,}327} = " + this.StrF("sphD"));
            _latexCategory.AddParagraph("где: $m = " + this.StrF("msum_without_vent") + "$ -- масса горючего вещества.");


            _latexCategory.AddParagraph("Таким образом, интенсивность теплового излучения составит:");
            _latexCategory.AddEquation("q = E_f F_q \\tau = " + this.StrF("QFireSphere") + ".");
        }

    }
}
