/*
 * A fire load made of one solid substance. It turns the inherited mass into a visible, bounded
 * input and picks the alphabetically first solid as a default. It writes the fire load Q = m·H
 * into the category LaTeX and assigns fire hazard classes from the fuel flag and from load per
 * floor area. GetLmin maps the substance's q onto a banded lower flammability limit, which is then
 * raised when Hparam is below 11.
 */
using System.Linq;

using telrara;
using telrara.Objects;

using categories.BaseClasses;
using categories.Properties;

using LaTeX;

namespace categories.Objects
{
    public class CSolidLoading : CSingleSubstanceLoading, ISolidLoading
    {
        public CSolidLoading()
            : base()
        { }

        public CSolidLoading(string name, CSolid solid, bool isUsedAsFuel, double mass)
            : base(name, solid, isUsedAsFuel)
        {
            _m = mass;
        }

        #region Реализация методов объекта асф

        public override void initialize()
        {
            base.initialize();

            //_Mass
            if (getProperty("m") is CDoubleProperty pm)
            {
                pm.Category = "01_Calc";
                pm.IsVisible = true;
                // The mass moves to the calculation group, becomes visible and gets a minimum of
                // 0.01, replacing the base's hidden, unbounded setup.
                pm.MinValue = 0.01;
            }
        }

        public override string getDefaultName()
        {
            return Resources.SolidLoading;
        }

        #region Image

        public override string ImageName
        {
            get
            {
                return "SolidLoading.png";
            }
        }

        #endregion

        #endregion

        public CSolid Solid
        {
            get
            {
                // This is null when the assigned substance is not a CSolid. CalculateCategory
                // reads Solid.H and therefore expects a CSolid.
                return Substance as CSolid;
            }
        }

        #region Реализация методов CSingleSubstanceLoading

        public override bool TrySelectSubstanceFromExisting()
        {
            // Candidates are the ISolid children of the model's first ISubstanceManager, ordered
            // by SubstanceName. If there are none, Substance keeps its value and the method
            // returns false.
            var solid = _model
                .getFirstObject<ISubstanceManager>()
                .getChildsCast<ISolid>()
                .OrderBy(x => x.SubstanceName)
                .FirstOrDefault();

            if (solid != null)
            {
                Substance = solid;
            }

            return solid != null;
        }

        protected override void CalculateCategory(IPlacement placement)
        {
            var def = m * Solid.H;

            string sDef, sRes;
            (def).ToLatexString("0.###", out sDef, telrara.Properties.Resources.muMJ, out sRes);

            _latexCategory.AddParagraph
            (
                "Пожарная нагрузка: $Q = " + CLatexExtentions.Str(this, "m") + " \\cdot " + CLatexExtentions.Str(Solid, "H") + " = " + sRes + "$."
            );
        }

        #endregion

        #region Классификация пожарной опасности

        public override void UpdateClassPUE(IPlacement placement)
        {
            // A solid used as engine fuel gets no class; any other solid gets cpP2a.
            ClassPUE = (IsUsedAsFuel) ? TClassPUE.cpNone : TClassPUE.cpP2a;

            _latexClassPUE.AddParagraph(ClassPUE.GetDescriptionInLatex());
        }

        public override void UpdateClassFZ(IPlacement placement)
        {
            ClassFZ = TClassFZ.czNone;

            // A zero or negative area leaves czNone. For example, m = 50 and H = 20 give 1000:
            // over an area of 500 that is 2 ≥ 1, so czP2a, while over 2000 it is 0.5, so czNone.
            if (placement.Square > 0)
            {
                if (Substance.H * m / placement.Square >= 1)
                {
                    ClassFZ = TClassFZ.czP2a;
                }
                else
                {
                    ClassFZ = TClassFZ.czNone;
                }
            }

            _latexClassPUE.AddParagraph(ClassFZ.GetDescriptionInLatex());
        }

        #endregion

        public override double GetLmin(double Hparam = 0)
        {
            double lmin;

            double q;
            // A substance without a defined q is read as q = 0 and lands in the lowest band,
            // giving 12.
            try
            {
                q = Substance.q;
            }
            catch (telrara.Exceptions.PropertyIsNotDefinedException)
            {
                q = 0;
            }

            // The bands run from q ≥ 50 (2.8) down to q below 5 (12), and neighbouring bands share
            // their edge values. Inside a band, q is passed to Utils.interpolate with the band's
            // edges and the lmin values at those edges; for example, q = 45 uses edges 40 and 50
            // with 3.2 and 2.8.
            if (q >= 50)
            {
                lmin = 2.8;
            }
            else if (q >= 40)
            {
                lmin = Utils.interpolate(q, 40, 50, 3.2, 2.8);
            }
            else if (q >= 30)
            {
                lmin = Utils.interpolate(q, 30, 40, 3.8, 3.2);
            }
            else if (q >= 25)
            {
                lmin = Utils.interpolate(q, 25, 30, 4, 3.8);
            }
            else if (q >= 20)
            {
                lmin = Utils.interpolate(q, 20, 25, 5, 4);
            }
            else if (q >= 15)
            {
                lmin = Utils.interpolate(q, 15, 20, 6, 5);
            }
            else if (q >= 10)
            {
                lmin = Utils.interpolate(q, 10, 15, 8, 6);
            }
            else if (q >= 5)
            {
                lmin = Utils.interpolate(q, 5, 10, 12, 8);
            }
            else
            {
                lmin = 12;
            }

            // An Hparam below 11 raises lmin by the shortfall. With the default 0 and q ≥ 50, the
            // result is 2.8 + 11 − 0 = 13.8; an Hparam of 11 or more leaves lmin unchanged.
            if (Hparam < 11)
            {
                lmin = lmin + 11 - Hparam;
            }

            return lmin;
        }
    }
}
