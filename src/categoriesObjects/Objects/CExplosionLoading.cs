/*
 * Abstract base for explosion-related loadings that registers their identification settings and
 * hidden report results as properties bound to backing fields by name, on top of the
 * single-substance loading. Two of the settings call UpdatePropertiesCondition when they change.
 * That method shows the group-quantity setting only for a composite mix that is marked as in a
 * group. afterSetParent resets the group quantity to 1 when a placement object is found. _dP,
 * _Zresult and _cloudVolume are only read here, through read-only accessors and report properties.
 */
using telrara.Objects;
using telrara.Properties;
using categories.BaseClasses;
using categories.Objects;
using System.Collections.Generic;

namespace categories.Objects
{
    public abstract class CExplosionLoading : CSingleSubstanceLoading, IExplosionLoading
    {

        /// <summary>
        ///  Максимальная кол-во групповых горючих жидкостей в группе
        /// </summary>
        protected int _MaxQuantityInGroup = 1;


        // Результаты


        protected double _dP;


        protected bool _isInGroupDP ;

        /// <summary>
        /// Параметр Z
        /// </summary>
        protected double _Zresult;

        /// <summary>
        /// Объём газовоздушного облака
        /// </summary>
        protected double _cloudVolume = double.NaN;


        /// <summary>
        /// Defaults to the first combo item, value 0; ExplosionMixtureCondition casts the integer
        /// Value of this pair to the enum.
        /// </summary>
        protected KeyValuePair<string, int> _ExplosionMixtureCondition = new KeyValuePair<string, int>(
                categories.Properties.Resources.emcWorking, 0);
        


        public CExplosionLoading() : base()
        {
        }

        public CExplosionLoading(string name, IBurnableSubstance substance, bool isUsedAsFuel)
            : base(name, substance, isUsedAsFuel)
        {
        }

        public override void initialize()
        {
            base.initialize();

            #region ГГО, параметры для расчета по ТКП

            {
                // The property is bound through the backing field's name, so the field and this
                // nameof must stay in step; toggling the flag re-evaluates which properties are
                // visible.
                var prpty = new CBoolProperty(nameof(isInGroupDP), this, nameof(_isInGroupDP));
                prpty.DisplayName = categories.Properties.Resources.isInGroupDP;
                prpty.ToolTip = categories.Properties.Resources.isInGroupDPToolTip;
                prpty.Category = "00_Identification";
                prpty.isAffectsTheResult = true;
                prpty.OnChange = _ => UpdatePropertiesCondition();
                addProperty(prpty);
            }

            {
                // Registered under nameof(MaxQuantityInGroup), but UpdatePropertiesCondition looks
                // it up by the literal "MaxQuantityInGroup", so renaming the accessor breaks that
                // lookup.
                var prpty = new CIntProperty(nameof(MaxQuantityInGroup), this, nameof(_MaxQuantityInGroup));
                prpty.DisplayName = categories.Properties.Resources.MaxQuantityInGroup;
                prpty.Category = "00_Identification";
                prpty.isAffectsTheResult = true;

                addProperty(prpty);
            }

            {
                var prpty = new CComboBoxProperty(nameof(ExplosionMixtureCondition), this, nameof(_ExplosionMixtureCondition));
                prpty.DisplayName = categories.Properties.Resources.ExplosionMixtureCondition;
                prpty.WidthEditField = 200;
                prpty.ToolTip = categories.Properties.Resources.ExplosionMixtureConditionToolTip;
                prpty.Category = "00_Identification";
                prpty.isAffectsTheResult = true;
                // Item values 0 and 1 end up as the int in _ExplosionMixtureCondition and are cast
                // straight to TExplosionMixtureCondition, so they must match that enum's values.
                prpty.Items.Add(categories.Properties.Resources.emcWorking, 0);
                prpty.Items.Add(categories.Properties.Resources.emcBreakage, 1);
                prpty.OnChange = _ => UpdatePropertiesCondition();
                addProperty(prpty);
            }

            #endregion


            {
                var prop = new CDoubleProperty(nameof(dP), this, nameof(_dP));
                prop.DisplayName = nameof(dP);
                prop.isInReport = true;
                prop.Format = "0.##";
                prop.MeasureUnit = Resources.mukPa;
                // Result properties are hidden in the editor but marked for inclusion in the
                // report.
                prop.IsVisible = false;
                addProperty(prop);
            }

            {
                // Registered under the key "Zresult", although the public accessor is named Z.
                var prop = new CDoubleProperty("Zresult", this, nameof(_Zresult));
                prop.isInReport = true;
                prop.Format = "0.###";
                prop.IsVisible = false;
                addProperty(prop);
            }

            {
                var prop = new CDoubleProperty(nameof(CloudVolume), this, nameof(_cloudVolume));
                prop.isInReport = true;
                prop.Format = "0.#";
                prop.MeasureUnit = Resources.muM3;
                prop.IsVisible = false;
                addProperty(prop);
            }
        }

        public override void afterSetParent()
        {
            base.afterSetParent();

            // Runs after the base has handled the new parent; when getObject<IPlacement>() returns
            // an object, any stored group quantity is discarded and set back to 1.
            if (this.getObject<IPlacement>() != null)
                _MaxQuantityInGroup = 1;
        }

        public double dP => _dP;

        public bool isInGroupDP => _isInGroupDP;

        public int MaxQuantityInGroup => _MaxQuantityInGroup;


        public double Z => _Zresult;


        /// <summary>
        /// Объём газовоздушного облака
        /// </summary>
        public double CloudVolume => _cloudVolume;

        public TExplosionMixtureCondition ExplosionMixtureCondition => ((TExplosionMixtureCondition)_ExplosionMixtureCondition.Value);

        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            // True when getObject<ICompositeLoading>() returns any non-null object, since `is
            // object` only tests for null.
            bool isCompositeMix = this.getObject<ICompositeLoading>() is object;

            // Example: a composite mix with isInGroupDP false hides MaxQuantityInGroup, and with
            // both true it is shown; visibility is set before the base pass runs.
            getProperty("MaxQuantityInGroup").IsVisible = isCompositeMix && isInGroupDP;

            base.UpdatePropertiesCondition(bWithChilds);
        }
    }
}
