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

            removeProperty(_propName_SubstanceName);
            removeProperty(_propName_CategoryByUser);
            removeProperty(_propName_Ef);
            removeProperty(_propName_CalcEfMethod);
            removeProperty(_propName_Tatm);
            removeProperty(_propName_IsUsedAsFuel);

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
                    case TOutdoorCategory.is_A: return "ocA.png";
                    case TOutdoorCategory.is_B: return "ocB.png";
                    case TOutdoorCategory.is_V: return "ocV.png";
                    case TOutdoorCategory.is_G: return "ocG.png";
                    case TOutdoorCategory.is_D: return "ocD.png";
                    default: return "NonburnableOutdoor.png";
                }
            }
        }


        public override bool TrySelectSubstanceFromExisting()
        {
            return true;
        }


        protected bool _IsHot = true;
        public bool IsHot => _IsHot;


        public override void UpdateCategory()
        {
            Category = IsHot ? TOutdoorCategory.is_G : TOutdoorCategory.is_D;
            if (Category == TOutdoorCategory.is_G)
            {
                _latexCategory.AddParagraph(Resources.OutdoorIsG);
            }
            else
            if (Category == TOutdoorCategory.is_D)
            {
                _latexCategory.AddParagraph(Resources.OutdoorIsD);
            }
        }


        public override void UpdateClassPUE()
        {
            ClassPUE = TClassPUE.not_def;
            _latexClassPUE.AddSection("Определение класса зоны наружной установки по ПУЭ");
            _latexClassPUE.AddParagraph(Resources.ClassPUE_None);
        }


        public override void Calc_Ef()
        {
            throw new System.NotSupportedException();
        }


        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
        }
    }
}
