/*
 * Defines a loading of non-burnable material. It removes the substance-name and fuel properties it
 * inherits, adds a reported IsHot flag that defaults to true, and creates its own non-burnable
 * substance during initialize. Its PUE and FZ classes are always none. Category text is written
 * only when the material is hot, and its minimum distance is always 0.
 */
using telrara.Objects;
using categories.BaseClasses;
using categories.Properties;
using LaTeX;

namespace categories.Objects
{
    class CNonburnableLoading : CSingleSubstanceLoading, INonburnableLoading
    {
        #region PROPERTIES
        protected bool _IsHot = true;
        #endregion

        #region COLLECTIONS

        #endregion

        #region CONST

        public override void initialize()
        {
            base.initialize();

            // These properties must be removed after base.initialize, because base.initialize is
            // where they are registered.
            removeProperty("SubstanceName");
            removeProperty("IsUsedAsFuel");

            var pIsHot = new CBoolProperty("IsHot", this, "_IsHot");
            pIsHot.DisplayName = Resources.IsHot;
            pIsHot.Category = "10_Calc";
            pIsHot.isInReport = true;
            addProperty(pIsHot);

            // A fresh substance is created and initialized here, replacing whatever the base set.
            _Substance = new CNonBurnableSubstance();
            _Substance.initialize();
        }

        #endregion

        #region OVERRIDES
        #region STANDARD INTERFACE

        public override string getDefaultName()
        {
            return Resources.NonburnableLoading;
        }

        #endregion

        #region ILoading INTERFACE

        protected override void CalculateCategory(IPlacement c)
        {
            // When IsHot is false, nothing is appended, so the category text stays empty.
            if (IsHot)
            {
                _latexCategory.AddParagraph($@"Негорючие вещества и материалы находятся в горячем, раскалённом или расплавленном состоянии.");
            }
        }


        public override void UpdateClassPUE(IPlacement c)
        {
            ClassPUE = TClassPUE.cpNone;
            _latexClassPUE.AddParagraph(ClassPUE.GetDescriptionInLatex());
        }
        public override void UpdateClassFZ(IPlacement c)
        {
            ClassFZ = TClassFZ.czNone;
            // The FZ description goes into the same buffer as the PUE text, so LatexCode_ClassPUE
            // holds both, in the order the two updates are called.
            _latexClassPUE.AddParagraph(ClassFZ.GetDescriptionInLatex());
        }

        public override string ImageName
        {
            get { return $"NonburnableLoading.png"; }
        }

        /// <summary>
        /// Reports success without choosing any existing substance, so the one created in
        /// initialize is kept.
        /// </summary>
        public override bool TrySelectSubstanceFromExisting()
        {
            return true;
        }
        #endregion

        #endregion

        #region METHODS

        /// <summary>
        /// Возвращает значение минимального расстояния до горючего материала/негорючей конструкции.
        /// </summary>
        public override double GetLmin(double Hparam = 0D)
        {
            // Returns 0 whatever Hparam is.
            return 0;
        }

        public bool IsHot => _IsHot;
        #endregion
    }
}
