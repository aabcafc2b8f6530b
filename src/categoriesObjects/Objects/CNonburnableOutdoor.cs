/*
 * Models an outdoor installation with no combustible substance, whose category comes from the
 * user's IsHot flag instead of a calculation. initialize removes the substance, Ef and
 * fuel-related properties inherited from COutdoorInstallation and adds IsHot. UpdateCategory maps
 * IsHot to ocG or ocD and writes the matching report paragraph, and UpdateClassPUE sets cpNone.
 */
namespace categories.Objects
{
    using telrara.Objects;
    using categories.BaseClasses;
    using categories.Properties;
    using LaTeX;
    using System;

    internal class CNonburnableOutdoor : COutdoorInstallation, IImagedObject
    {


        public override void initialize()
        {
            base.initialize();

            // The substance, user category, Ef, Ef method, Tatm and fuel-use properties do not
            // apply here, so they are removed before IsHot is added.
            removeProperty(_propName_SubstanceName);
            removeProperty(_propName_CategoryByUser);
            removeProperty(_propName_Ef);
            removeProperty(_propName_CalcEfMethod);
            removeProperty(_propName_Tatm);
            removeProperty(_propName_IsUsedAsFuel);

            // IsHot is bound to the _IsHot field, which defaults to true, so a new object is
            // categorised as ocG until the user clears it.
            addProperty(new CBoolProperty(nameof(IsHot), this, nameof(_IsHot))
            {
                DisplayName = Resources.IsHot,
                Category = "10_Calc",
                isInReport = true
            });

            UpdatePropertiesCondition();
        }


        public override string getDefaultName()
        {
            return Resources.NonburnableOutdoor;
        }


        public string ImageName
        {
            get
            {
                switch (Category)
                {
                    case TOutdoorCategory.ocA: return "ocA.png";
                    case TOutdoorCategory.ocB: return "ocB.png";
                    case TOutdoorCategory.ocV: return "ocV.png";
                    case TOutdoorCategory.ocG: return "ocG.png";
                    case TOutdoorCategory.ocD: return "ocD.png";
                    default: return "NonburnableOutdoor.png";
                }
            }
        }


        /// <summary>
        /// No substance is needed, so this reports success without assigning one.
        /// </summary>
        public override bool TrySelectSubstanceFromExisting()
        {
            return true;
        }


        protected bool _IsHot = true;
        public bool IsHot => _IsHot;


        public override void UpdateCategory()
        {
            // True gives ocG and false gives ocD; CategoryByUser is not consulted.
            Category = IsHot ? TOutdoorCategory.ocG : TOutdoorCategory.ocD;
            if (Category == TOutdoorCategory.ocG)
            {
                _latexCategory.AddParagraph(Resources.OutdoorIsG);
            }
            else
            if (Category == TOutdoorCategory.ocD)
            {
                _latexCategory.AddParagraph(Resources.OutdoorIsD);
            }
        }


        public override void UpdateClassPUE()
        {
            ClassPUE = TClassPUE.cpNone;
            _latexClassPUE.AddSection("Определение класса зоны наружной установки по ПУЭ");
            _latexClassPUE.AddParagraph(Resources.ClassPUE_None);
        }


        public override void Calc_Ef()
        {
            // Ef is not defined for this object, so any caller reaching this gets
            // NotSupportedException.
            throw new System.NotSupportedException();
        }


        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
        }
    }
}
