/*
 * Holds the inputs, defaults and calculated intermediates of a dust explosion load. The other
 * parts of the class bind properties to these fields by name, read them in the calculation and
 * write results back into them. Selection fields are (display text, integer code) pairs whose
 * codes match the combo-box items registered in initialize.
 */
using System;
using System.Collections.Generic;
using telrara.Objects;
using categories.BaseClasses;
using categories.Properties;

namespace categories.Objects
{
    public partial class CDustLoading : CExplosionLoading, ITechApparateDust, IDustLoading
    {
        /// <summary>
        /// Hidden flag kept only so that setting it true switches the cloud-volume option to manual
        /// entry, through the VdustIsKnown handler in initialize.
        /// </summary>
        [Obsolete]
        private bool _VdustIsKnown;
        private double _mav;
        private double _qsum;
        private double _Kp;
        private double _mvz;
        private double _mp;
        private double _m1;
        private double _m2;
        private double _alpha;
        private double _beta2;
        private double _CleaningK1;
        private double _CleaningK2;
        private double _m_18;
        private double _m_by_volume;
        /// <summary>
        /// Starts as not defined; while the load has pipeline children, reading SwitchOffTime
        /// throws until a method is chosen.
        /// </summary>
        private KeyValuePair<string, int> _SwitchOffMethod = new KeyValuePair<string, int>(Resources.soNotDefined, (int)TSwitchOffMethod.soNotDefined);
        private double _SwitchOffTime = 300;
        private double _Mdust = 5;
        private double _FullMdust = 50;
        public double FullMdust => _FullMdust;
        private double _Disp = 300;
        /// <summary>
        /// Starts at the unknown option, under which Calc_m estimates the cloud from the dust mass
        /// instead of reading _Vdust.
        /// </summary>
        protected KeyValuePair<string, int> _VdustOption = new KeyValuePair<string, int>(telrara.Properties.Resources.NoValue, (int)TVdustOption.Unknown);
        protected double _VdustConeHeight = 2;
        private double _DustF = 1;
        private double _Vdust = 30;
        protected double _ro = 0.25;
        protected KeyValuePair<string, int> _RhoOption = new KeyValuePair<string, int>(Resources.ceManual, 0);
        private double _Kfire = 1;
        private KeyValuePair<string, int> _CleaningType_1 = new KeyValuePair<string, int>(Resources.ctMechanic09, (int)TCleaningType.ctMechanic09);
        private KeyValuePair<string, int> _CleaningType_2 = new KeyValuePair<string, int>(Resources.ctManual06, (int)TCleaningType.ctManual06);
        private double _Kvz = 0.9;
        private KeyValuePair<string, int> _FormulaType = new KeyValuePair<string, int>("(А.22)", 0);
        private double _mroom1 = 25;
        private double _mroom2 = 5;
        private double _beta1 = 1;
        private double _Fp1 = 10;
        private double _Fp2 = 100;
        private double _Gp1 = 0.05;
        private double _Gp2 = 0.05;
        private double _Tdusting1 = 40;
        private double _Tdusting2 = 8;

        public CDustLoading()
        {
        }

        /// <summary>
        /// A supplied pipelinesSwitchOffTime selects the automatic method with an entered time and
        /// stores that value; without it the undefined method and 300 s stay.
        /// </summary>
        public CDustLoading(string name, CDust dust, bool isUsedAsFuel, double? pipelinesSwitchOffTime = null)
            : base(name, dust, isUsedAsFuel)
        {
            if (pipelinesSwitchOffTime.HasValue)
            {
                _SwitchOffMethod = new KeyValuePair<string, int>(Resources.soAutomaticX, (int)TSwitchOffMethod.soAutomaticX);
                _SwitchOffTime = pipelinesSwitchOffTime.Value;
            }
        }
    }
}
