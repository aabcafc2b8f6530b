/*
 * Defines a dust substance. It extends the solid substance with one more double value, nkpv,
 * registered as a reported, result-affecting property with a lower bound of 1. Like the inherited
 * values, its getter records the read and throws if the value is still NaN.
 */
using LaTeX;
using telrara.Objects;
using telrara.Objects.Properties;
using categories.BaseClasses;
using categories.Properties;

namespace categories.Objects
{
    /// <summary>
    /// Пыль
    /// </summary>
    public class CDust : CSolid, IDust
    {
	    public CDust()
	    {
	    }

	    /// <summary>
	    /// Hands name, heating value and flux density up the base chain, and stores nkpv directly.
	    /// </summary>
	    public CDust(string name, double lowerHeatingValue, double criticalDensityOfTheIncidentRadiantFlux, double nkpv) :
		    base(name, lowerHeatingValue, criticalDensityOfTheIncidentRadiantFlux)
	    {
		    _nkpv = nkpv;
	    }

	    /// <summary>
	    /// The default name is the literal type name, not a resource string.
	    /// </summary>
	    public override string getDefaultName()
	    {
		    return "CDust";
	    }

        public override void initialize()
        {
            base.initialize();

            // Added after base.initialize, so nkpv follows the inherited substance properties.
            var pNKPV = new CDoubleProperty("nkpv", this, "_nkpv");
            pNKPV.DisplayName = Resources.NKPV;
            pNKPV.Category = "01_Substance";
            pNKPV.isInReport = true;
            pNKPV.Format = "0.#";
            pNKPV.MeasureUnit = telrara.Properties.Resources.mugPerM3;
            pNKPV.MinValue = 1;
            pNKPV.isAffectsTheResult = true;
            addProperty(pNKPV);
        }

        #region ISubstanceInCategorisationExtentions INTERFACE
        public override string ImageName => $@"Dust.png";
        #endregion

        /// <summary>
        /// Same guard as the base getters: UseProperty, then an exception if _nkpv is NaN. The
        /// setter bypasses the property system.
        /// </summary>
        public double nkpv
        {
            get
            {
                UseProperty("nkpv");
                CheckProperty("nkpv");
                return _nkpv;
            }
            set
            {

                _nkpv = value;
            }
        }

        #region PROPERTIES
        private double _nkpv;
        #endregion
    }
}
