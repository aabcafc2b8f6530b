/*
 * A substance treated as non-burnable. After the base initialize has set its defaults, it
 * overwrites _H and _psi with zero and _q with double.MaxValue. It also supplies its own default
 * name and image.
 */
using telrara;
using telrara.Objects;

using categories.BaseClasses;

namespace categories.Objects
{
    /// <summary>
    /// Класс, представляющий негорючее вещество
    /// </summary>
    class CNonBurnableSubstance : CBurnableSubstance
    {
        #region MyRegion

        public override void initialize()
        {
            base.initialize();

            _H = 0;
            _psi = 0;
            _q = double.MaxValue;
        }

        #endregion

        public override string getDefaultName()
        {
            return "CNonBurnableSubstance";
        }

        #region Image

        public override string ImageName
        {
            get
            {
                return "CNonBurnableSubstance.png";
            }
        }

        #endregion
    }
}
