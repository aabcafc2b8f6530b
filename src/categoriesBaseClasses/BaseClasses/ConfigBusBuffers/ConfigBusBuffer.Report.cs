/*
 * Maps each zone-class method to its display label for the report options.
 */
using telrara.Buses;
using categories.BaseClasses.ConfigBusBuffers;

using System;

namespace categories.BaseClasses.ConfigBusBuffers
{
    // enum EClassZoneMethod объявлен в Solution/BaseClasses/ConfigBusBuffers.cs (с Description)

    public static class EClassZoneMethodExtentions
    {
        public static string ToLocalizedString(this EClassZoneMethod classZoneMethod)
        {
            switch (classZoneMethod)
            {
                case EClassZoneMethod.PUE: return "по ПУЭ";
                case EClassZoneMethod.FZ: return "по ФЗ-123";
                // Any value other than PUE or FZ throws NotImplementedException.
                default: throw new NotImplementedException();
            }
        }
    }
}
