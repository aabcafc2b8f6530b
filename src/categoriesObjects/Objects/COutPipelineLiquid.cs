using categories.BaseClasses;
using telrara.Objects;
using categories.Properties;
using telrara.Properties;

namespace categories.Objects
{
    /// <summary>
    /// Жидкостной выходящий трубопровод
    /// </summary>
    internal class COutPipelineLiquid : COutPipeline, IOutPipelineLiquid
    {
        #region Инициализация
        /// <summary>
        /// Инициализация нового экземпляра класса трубопровода
        /// </summary>
        public COutPipelineLiquid()
            : base() {
        
        }
        /// <summary>
        /// Инициализация нового экземпляра класса трубопровода
        /// </summary>
        /// <param name="name">
        /// Значение имени
        /// </param>
        /// <param name="innerDiameter">
        /// Значение внутреннего диаметра
        /// </param>
        /// <param name="length">
        /// Значение длины
        /// </param>
        public COutPipelineLiquid(
            string name, double? innerDiameter, double? length
            ) : base(name, innerDiameter, length) { }
        #endregion
        #region Интерфейс
        /// <summary>
        /// Преобразовать перед тем, как установить родительский объект
        /// </summary>
        public override IObject castToParent(IObject obj)
        {
            // The first match in this order wins: liquid loading, liquid apparatus, liquefied-gas
            // loading, liquefied-gas apparatus. So a liquid pipeline can also sit under
            // liquefied-gas owners. The result is null when none matches.
            return obj.getObject<ILiquidLoading>() ?? obj.getObject<ITechApparateLiquid>()
                ?? obj.getObject<ILiquefiedGasLoading>() ?? obj.getObject<ITechApparateLiquefiedGas>();
        }

        #endregion

    }
}
