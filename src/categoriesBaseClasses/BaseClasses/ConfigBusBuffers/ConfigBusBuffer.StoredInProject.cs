/*
 * Maps each default-temperature option to its display label, taken from the categories resources.
 */
using telrara.Buses;
using telrara.Properties;
using categories.BaseClasses.ConfigBusBuffers;
using System;

namespace categories.BaseClasses.ConfigBusBuffers
{
    // enum EDefaultTemperatureOption объявлен в Solution/BaseClasses/ConfigBusBuffers.cs (с Description, FormerlySerializedAs)

    public static class DefaultTemperatureExtentions
    {
        public static string ToLocalizedString(this EDefaultTemperatureOption me)
        {
            switch (me)
            {
                case EDefaultTemperatureOption.byDefault: return categories.Properties.Resources.TemperatureByDefaultOption;
                case EDefaultTemperatureOption.byClimate: return categories.Properties.Resources.TemperatureByClimateOption;
                case EDefaultTemperatureOption.byReglament: return categories.Properties.Resources.TemperatureByReglamentOption;
                // Values other than the three listed options throw NotImplementedException, so a
                // new enum member needs its own case here.
                default: throw new NotImplementedException();
            }
        }
    }

}
