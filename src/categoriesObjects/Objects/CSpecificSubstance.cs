/*
 * A burnable-substance subtype that supplies only the default name "SpecificSubstance" and reuses
 * the "SolidLoading.png" image.
 */
using telrara;
using telrara.Objects;

using categories.BaseClasses;

namespace categories.Objects
{
    class CSpecificSubstance : CBurnableSubstance
    {
        public override string getDefaultName()
        {
            return "SpecificSubstance";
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
    }
}
