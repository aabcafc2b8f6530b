/*
 * Common option group whose UIScale, initially 1, is overwritten from the configuration bus on
 * construction.
 */
using telrara.Common;
using telrara.Properties;
using categories.BaseClasses.ConfigBusBuffers;
using NLog;

namespace categories.BaseClasses.ConfigBusBuffers 
{ 

    public class CommonOptions : OptionsGroup
    {
        public double UIScale { get; set; } = 1d;

        public CommonOptions() 
            => Load();

    }
}
