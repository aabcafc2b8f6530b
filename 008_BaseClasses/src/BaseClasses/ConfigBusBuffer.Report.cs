using telrara.Buses;
using categories.BaseClasses.ConfigBusBuffers;

using System;

namespace categories.BaseClasses.ConfigBusBuffers
{
    public enum EClassZoneMethod
    {
        /// <summary>
        /// По ПУЭ
        /// </summary>
        PUE,
        /// <summary>
        /// По ФЗ-123
        /// </summary>
        FZ
    }

    public static class EClassZoneMethodExtentions
    {
        public static string ToLocalizedString(this EClassZoneMethod classZoneMethod)
        {
            switch (classZoneMethod)
            {
                case EClassZoneMethod.PUE: return "по ПУЭ";
                case EClassZoneMethod.FZ: return "по ФЗ-123";
                default: throw new NotImplementedException();
            }
        }
    }
}
