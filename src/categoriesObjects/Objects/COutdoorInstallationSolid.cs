/*
 * Models an outdoor installation holding a solid substance, adding fire area and storage height
 * inputs and deriving its category from the heat flux computed by Calc_QBurning. The constructor
 * seeds the Ef method and fire area. initialize builds and reorders the calculation properties,
 * and UpdatePropertiesCondition keeps Ef editable only for manual entry. UpdateCategory and
 * UpdateClassPUE append to the report buffers _latexCategory and _latexClassPUE. UpdateClassPUE
 * reads the Category left by UpdateCategory together with IsUsedAsFuel.
 */
using telrara.Objects;
using categories.BaseClasses;
using categories.Properties;
using LaTeX;
using System.Collections.Generic;
using System.Linq;

namespace categories.Objects
{
    internal class COutdoorInstallationSolid : COutdoorInstallation, IImagedObject
    {
        protected double _StorageHeight;


        public COutdoorInstallationSolid()
        {
            // 4 is the key paired with ceSolid in the Ef method combo built in initialize, so the
            // solid method is selected by default.
            _CalcEfMethod = new KeyValuePair<string, int>(Resources.ceSolid, 4);
            _Ffire = 20;
        }


        public override void initialize()
        {
            base.initialize();

            // Orders continue after the inherited properties. With 12 existing properties prpOrder
            // starts at 120, so Ffire gets 121 and StorageHeight 122, and the Ef method and Ef
            // follow.
            int prpOrder = _properties.Count * 10;


            var prp_Ffire = new CDoubleProperty(nameof(Ffire), this, nameof(_Ffire))
            {
                DisplayName = Resources.FireSquare,
                Category = "01_Calc",
                Order = ++prpOrder,
                isInReport = true,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muM2,
                MinValue = 1.0,
                isAffectsTheResult = true
            };
            addProperty(prp_Ffire);


            var prp_StorageHeight = new CDoubleProperty(nameof(StorageHeight), this, nameof(_StorageHeight))
            {
                DisplayName = Resources.StorageHeight,
                Category = prp_Ffire.Category,
                Order = ++prpOrder,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muMeter,
                isInReport = true,
                MinValue = 0.0,
                MaxValue = 20.0,
                isAffectsTheResult = true
            };
            addProperty(prp_StorageHeight);


            // The inherited Ef method combo is moved into the same category and its choices are
            // reduced to the solid method (4) and manual entry (5); the null check skips this when
            // the base did not register the combo.
            var pCalcEfMethod = getProperty(_propName_CalcEfMethod) as CComboBoxProperty;
            if (pCalcEfMethod != null)
            {
                pCalcEfMethod.Category = prp_Ffire.Category;
                pCalcEfMethod.Order = ++prpOrder;
                pCalcEfMethod.Items.Clear();
                pCalcEfMethod.Items.Add(Resources.ceSolid, 4);
                pCalcEfMethod.Items.Add(Resources.ceManual, 5);
            }


            var prpEf = getProperty(_propName_Ef);
            if (prpEf != null)
            {
                prpEf.Category = prp_Ffire.Category;
                prpEf.Order = ++prpOrder;
            }


            // Set after base.initialize so that the initial Ef matches the value Calc_Ef assigns
            // for method 4.
            _Ef = 40.0;


            UpdatePropertiesCondition();
        }


        public override string getDefaultName()
        {
            return Resources.OutdoorInstallationSolid;
        }


        public CSolid Solid => Substance as CSolid;


        public override bool TrySelectSubstanceFromExisting()
        {
            // Picks the alphabetically first solid in the model's first substance manager. It
            // returns false and leaves Substance unchanged when there is none.
            var vSolid = _model.getFirstObject<ISubstanceManager>()
                               .getChildsCast<ISolid>()
                               .OrderBy(x => x.SubstanceName)
                               .FirstOrDefault();
            if (vSolid == null)
            {
                return false;
            }
            else
            {
                Substance = vSolid;
                return true;
            }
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
                    case TOutdoorCategory.ocUnknown:
                        {
                            // A non-empty category report while the category is still unknown
                            // selects the alternative image.
                            if (_latexCategory.Length > 0)
                                return "OutdoorInstallationSolidEx.png";
                            else
                                return "OutdoorInstallationSolid.png";
                        }
                    default: return "OutdoorInstallationSolid.png";
                }
            }
        }

        public double StorageHeight => _StorageHeight;
        public double Ffire => _Ffire;


        public override void Calc_Ef()
        {
            // Only the solid method recomputes Ef; with manual entry (5) the user's value is kept.
            if (CalcEfMethod.Value == 4)
            {
                _Ef = 40.0;
            }
        }


        public override void UpdateCategory()
        {
            switch (CategoryByUser)
            {
                case TOutdoorCategory.ocUnknown:
                    // Fills _QBurning before the comparison. For example, 5 gives ocV; 3 with
                    // IsUsedAsFuel false gives ocD; 3 with IsUsedAsFuel true gives ocG.
                    Calc_QBurning();
                    Category = _QBurning > 4 ? TOutdoorCategory.ocV
                                             : IsUsedAsFuel == false ? TOutdoorCategory.ocD
                                                                     : TOutdoorCategory.ocG; 

                    _latexCategory.AddParagraph(Resources.OutdoorCriteria1);
                    _latexCategory.AddParagraph(Resources.OutdoorCriteria2);
                    _latexCategory.AddParagraph(Resources.OutdoorCriteria3);
                    _latexCategory.AddParagraph("Интенсивность теплового излучения от очага пожара на расстоянии 30~м от наружной установки составляет $q = " + this.StrF("QBurning")
                                                + "$, что " + (_QBurning > 4 ? "превышает" : "не превышает") + " 4 кВт/м².");
                    if (Category == TOutdoorCategory.ocG)
                    {
                        _latexCategory.AddParagraph(Resources.OutdoorIsG);
                    }
                    else
                    {
                        _latexCategory.AddParagraph("В соответствии с вышеприведёнными критериями и п.~7.3 СП~12.13130.2009 рассматриваемая установка относится к категории " + Category.ToLocalizedString() + ".");
                    }

                    break;

                case TOutdoorCategory.ocG:
                    _latexCategory.AddParagraph(Resources.OutdoorIsG);
                    break;
                
                case TOutdoorCategory.ocD:
                    _latexCategory.AddParagraph(Resources.OutdoorIsD);
                    break;
                
                // User choices other than unknown, ocG and ocD throw NotSupportedException. For
                // ocG and ocD only the paragraph is written here, and Category is not assigned.
                default:
                    throw new System.NotSupportedException();
            }
        }


        public override void UpdateClassPUE()
        {
            _latexClassPUE.AddSection("Определение класса зоны наружной установки по ПУЭ");
            // There is no zone class when the user picked ocD, the result is ocG, or the material
            // is used as fuel. A calculated ocD or an ocV without fuel use gives cpP3.
            if (CategoryByUser == TOutdoorCategory.ocD || Category == TOutdoorCategory.ocG || IsUsedAsFuel)
            {
                ClassPUE = TClassPUE.cpNone;
                _latexClassPUE.AddParagraph(Resources.ClassPUE_None);
            }
            else
            {
                ClassPUE = TClassPUE.cpP3;
                _latexClassPUE.AddParagraph(Resources.ClassPUE_P3);
            }
        }


        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            HidePropertiesIfUserDefinedCategory();


            // Ef's read-only state is updated only for calculated categories, after
            // HidePropertiesIfUserDefinedCategory has handled user-chosen ones.
            if (CategoryByUser == TOutdoorCategory.ocUnknown)
            {
                getProperty("Ef").IsReadOnly = !(CalcEfMethod.Value == 5);
            }


            base.UpdatePropertiesCondition(bWithChilds);
        }
    }
}
