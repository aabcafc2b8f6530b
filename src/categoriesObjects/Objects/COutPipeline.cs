/*
 * Abstract outdoor pipeline that keeps CPipeline's name, diameter and length constructors and only
 * supplies its default name and a fixed report image.
 */
using telrara.Objects;
using categories.BaseClasses;
using categories.Properties;

namespace categories.Objects
{
    internal abstract class COutPipeline : CPipeline, IOutPipeline, IImagedObject
    {
        public COutPipeline() { }
        public COutPipeline(string name, double? innerDiameter, double? length)
            : base(name, innerDiameter, length)
        { }


        public override string getDefaultName()
        {
            return Resources.OutPipeline;
        }


        public string ImageName => "OutPipeline.png";
    }
}
