/*
 * A burnable-substance subtype for solids that adds only the default name "CSolid" and the image
 * "Solid.png". Its second constructor passes the name, lower heating value and critical radiant
 * flux density straight to the base.
 */
using telrara;
using telrara.Objects;

using categories.BaseClasses;

namespace categories.Objects
{
    public class CSolid : CBurnableSubstance, ISolid
    {
        public CSolid() :
            base()
        { }

        public CSolid(string name, double lowerHeatingValue, double criticalDensityOfTheIncidentRadiantFlux) :
            base(name, lowerHeatingValue, criticalDensityOfTheIncidentRadiantFlux)
        { }

        public override string getDefaultName()
        {
            return "CSolid";
        }

        #region Image

        public override string ImageName
        {
            get
            {
                return "Solid.png";
            }
        }

        #endregion
    }
}
