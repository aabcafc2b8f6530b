using categories.BaseClasses;
using telrara.Objects;
using categories.Properties;
using telrara.Properties;

namespace categories.Objects
{
    /// <summary>
    /// Газовый выходящий трубопровод
    /// </summary>
    internal class COutPipelineGas : COutPipeline, IOutPipelineGas
    {
        /// <summary>
        /// Давление
        /// </summary>
        protected double _P = double.NaN;
        #region Инициализация
        /// <summary>
        /// Инициализация нового экземпляра класса трубопровода
        /// </summary>
        public COutPipelineGas()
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
        /// <param name="pressure">
        /// Давление
        /// </param>
        public COutPipelineGas(
            string name, double? innerDiameter, double? length, double? pressure
            ) : base(name, innerDiameter, length)
        {
            // A null pressure leaves _P as NaN, which afterSetParent treats as not set.
            if (pressure.HasValue)
                _P = (double)pressure;
        }
        /// <summary>
        /// Инициализация выходящего трубопровода стандартными свойствами
        /// </summary>
        public override void initialize()
        {
            base.initialize();
            addProperty(new CDoubleProperty("P", this, "_P",
                displayName: categories.Properties.Resources.PressureWithAtm,
                toolTip: categories.Properties.Resources.FullPressureToolTip,
                category: "01_Calc",
                format: "0.#",
                measureUnit: telrara.Properties.Resources.mukPa,
                minValue: 101,
                isAffectsTheResult: true));
        }
        #endregion
        #region Интерфейс
        /// <summary>
        /// Преобразовать перед тем, как установить родительский объект
        /// </summary>
        public override IObject castToParent(IObject obj)
        {
            // A gas loading is preferred over a gas apparatus. The result is null when the object
            // is neither.
            return obj.getObject<IGasLoading>() ?? obj.getObject<ITechApparateGas>();
        }
        #endregion
        #region Свойства
        /// <summary>
        /// Давление
        /// </summary>
        public double P
        {
            get { return _P; }
            set
            {
                setPropertyValue("P", value);
            }
        }
        #endregion
        #region Методы
        public override void afterSetParent()
        {
            base.afterSetParent();
            // The owner's pressure is inherited only while P is still NaN. A pressure already
            // given, including one from the constructor, is kept. The value goes through the P
            // setter and therefore through setPropertyValue.
            if (double.IsNaN(this.P) == true)
            {
                var iOwner = getObjectCast<ITechApparateGas>();
                if (iOwner != null)
                    this.P = iOwner.P;
            }
        }
        #endregion
    }
}
