using System.Collections.Generic;
using System.Linq;
using categories.BaseClasses;
using telrara.Objects;
using categories.Properties;
using telrara.Properties;
using NLog;


namespace categories.Objects
{
    /// <summary>
    /// Базовый трубопровод
    /// </summary>
    internal abstract class CPipeline : CObject, IPipeline
    {
        #region Поля
        /// <summary>
        /// Параметр трубопровода: работа <code>true</code> или не работает <code>false</code>
        /// </summary>
        protected bool _IsEnabled = true;

        /// <summary>
        /// Диаметр трубы
        /// </summary>
        protected double _d = 0.05;
        /// <summary>
        /// Длина трубы
        /// </summary>
        protected double _L = 20;
        /// <summary>
        /// Порядковый номер трубопровода
        /// </summary>
        protected int _order = -1;
        #endregion
        #region Инициализация
        /// <summary>
        /// Инициализация нового экземпляра класса трубопровода
        /// </summary>
        public CPipeline()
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
        public CPipeline(
            string name, double? innerDiameter, double? length
            ) : base()
        {
            // A blank name keeps the base default. A null diameter or length keeps 0.05 m or 20 m.
            if (string.IsNullOrWhiteSpace(name) == false)
                this._name = name;
            if (innerDiameter.HasValue)
                _d = (double)innerDiameter;
            if (length.HasValue)
                _L = (double)length;
        }
        /// <summary>
        /// Инициализация трубопровода стандартными свойствами для любого вида трубопровода
        /// </summary>
        public override void initialize()
        {
            base.initialize();
            // Field names are passed as strings and must match the field declarations.
            addProperty(new CBoolProperty("IsEnabled", this, "_IsEnabled",
                isVisible: false,
                isAffectsTheResult: true));
            addProperty(new CDoubleProperty("d", this, "_d",
                displayName: categories.Properties.Resources.InnerDiameter,
                category: "01_Calc",
                format: "0.###",
                measureUnit: telrara.Properties.Resources.muMeter,
                minValue: 0,
                isAffectsTheResult: true));
            addProperty(new CDoubleProperty("L", this, "_L",
                displayName: categories.Properties.Resources.Length,
                category: "01_Calc",
                format: "0.#",
                measureUnit: telrara.Properties.Resources.muMeter,
                minValue: 0,
                isAffectsTheResult: true));
            // Order is hidden; -1 means no number has been assigned yet.
            addProperty(new CIntProperty("Order", this, "_order",
                category:"Order",
                displayName:"Order",
                isVisible:false));
        }
        #endregion
        #region Интерфейс
        /// <summary>
        /// Параметр трубопровода: работа <code>true</code> или не работает <code>false</code>
        /// </summary>
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                setPropertyValue("IsEnabled", value);
            }
        }
        /// <summary>
        /// Установить состояние привязки к деактивированному родительскому объекту
        /// </summary>
        public void CheckDeactivatedAfterSetParent()
        {
            // This can only switch the pipeline off; it never switches it back on.
            var iDeactivated = _parent as IDeactivatableObject;
            if (iDeactivated != null && iDeactivated.IsEnabled == false)
            {
                _IsEnabled = false;
            };
        }
        #endregion
        #region Методы
        /// <summary>
        /// Вызывается после установки родительского объекта
        /// </summary>
        public override void afterSetParent()
        {
            base.afterSetParent();
            CheckDeactivatedAfterSetParent();
            // A stored order is kept. An unassigned one becomes the largest sibling order plus
            // one, so siblings 0, 1, 4 give 5. Max throws if the parent has no IOrderedObject
            // children.
            if (_order == -1 && _parent != null)
            {
                Order = (_parent.getChildsCast<IOrderedObject>() as IEnumerable<IOrderedObject>).Max(x => x.Order) + 1;
            }
        }
        #endregion
        #region Свойства
        /// <summary>
        /// Диаметр трубы
        /// </summary>
        public double d
        {
            get { return _d; }
            set
            {
                setPropertyValue("d", value);
            }
        }

        /// <summary>
        /// Длина трубы
        /// </summary>
        public double L
        {
            get { return _L; }
            set
            {
                setPropertyValue("L", value);
            }
        }

        /// <summary>
        /// Объем трубопровода
        /// </summary>
        public double V
        {
            get
            {
                // Uses πd²L/4 with π rounded to 3.1416. The defaults 0.05 m and 20 m give ≈ 0.0393
                // m³.
                return 3.1416 * d * d * L / 4;
            }
        }

        /// <summary>
        /// Порядковый номер трубопровода
        /// </summary>
        public int Order
        {
            get
            {
                return _order;
            }
            // This writes the field directly, so no property change notification is raised.
            set
            {
                _order = value;
            }
        }
        #endregion
    }
}
