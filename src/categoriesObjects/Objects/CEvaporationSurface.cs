/*
 * Models a surface from which a liquid evaporates: its area, the mass of substance on it, and two
 * hidden values for evaporation duration and evaporated mass. The values are exposed both as plain
 * properties and as entries registered with the property system in initialize. When the object
 * gets a parent, afterSetParent copies a disabled state down from the parent and gives the surface
 * an order number after its siblings. castToParent accepts only a liquid-loading or a liquid
 * tech-apparatus object as a parent.
 */
namespace categories.Objects
{
    using System.Linq;

    using telrara;
    using telrara.Objects;

    using categories.BaseClasses;

    public class CEvaporationSurface : CObject, IEvaporationSurface, IDeactivatableObject, IOrderedObject
    {
        protected double _Tvaporing = 0;
        protected double _Mvapor;
        protected bool _IsEnabled = true;

        /// <summary>
        /// Площадь поверхности испарения, м^2
        /// </summary>
        protected double _Square = 5.0;

        /// <summary>
        /// Масса вещества в поверхности испарения, кг
        /// </summary>
        protected double _Mass = 1.0;

        private int _order = -1;

        public CEvaporationSurface()
        {
        }

        /// <summary>
        /// A null, empty or whitespace name leaves the base default name in place. Square and mass
        /// are stored as given, with no check against the MinValue limits that initialize registers
        /// later.
        /// </summary>
        public CEvaporationSurface(string name, double square, double mass)
        {
            if (!string.IsNullOrWhiteSpace(name))
            {
                this._name = name;
            }

            this._Square = square;
            this._Mass = mass;
        }

        /// <summary>
        /// Each registration pairs a public property name with the backing field's name as a
        /// string, so renaming a field means updating that string too. The flags marking properties
        /// as affecting the result cover IsEnabled, Square, Mass and Tvaporing, but not Order or
        /// Mvapor.
        /// </summary>
        public override void initialize()
        {
            base.initialize();

            this.addProperty(new CBoolProperty("IsEnabled", this, "_IsEnabled")
            {
                IsVisible = false,
                isAffectsTheResult = true
            });

            this.addProperty(new CDoubleProperty("Square", this, "_Square")
            {
                DisplayName = categories.Properties.Resources.EvaporationSquare,
                Category = "01_CEvaporationSurface",
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muM2,
                MinValue = 0.01,
                isAffectsTheResult = true
            });

            this.addProperty(new CDoubleProperty("Mass", this, "_Mass")
            {
                DisplayName = categories.Properties.Resources.EvaporationMass,
                Category = "01_CEvaporationSurface",
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKg,
                MinValue = 0,
                isAffectsTheResult = true
            });

            this.addProperty(new CIntProperty("Order", this, "_order")
            {
                Category = "Order",
                DisplayName = "Order",

                IsVisible = false
            });

            this.addProperty(new CDoubleProperty("Tvaporing", this, "_Tvaporing")
            {
                DisplayName = categories.Properties.Resources.DurationOfEvaporation,

                IsVisible = false,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muSeconds,
                isAffectsTheResult = true

            });

            this.addProperty(new CDoubleProperty("Mvapor", this, "_Mvapor")
            {

                IsVisible = false,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKg
            });
        }

        public override string getDefaultName()
        {
            return categories.Properties.Resources.EvaporationSurface;
        }

        /// <summary>
        /// Tries an ILiquidLoading first and falls back to an ITechApparateLiquid, so an object
        /// exposing both is treated as a liquid loading.
        /// </summary>
        public override IObject castToParent(IObject obj)
        {
            return obj.getObject<ILiquidLoading>() as ILiquidLoading??obj.getObject<ITechApparateLiquid>();
        }
        
        public bool IsEnabled
        {
            get
            {
                return _IsEnabled;
            }
            set
            {
                // The setter goes through the registered "IsEnabled" property, unlike the other
                // setters here, which write their fields directly.
                setPropertyValue("IsEnabled", value);
            }
        }

        /// <summary>
        /// This can only turn the surface off. It writes the field directly and never re-enables
        /// the surface when the parent is enabled.
        /// </summary>
        public void CheckDeactivatedAfterSetParent()
        {
            if (_parent is IDeactivatableObject device && !device.IsEnabled)
                _IsEnabled = false;
        }

        public override void afterSetParent()
        {
            base.afterSetParent();
            CheckDeactivatedAfterSetParent();

            // An order of -1 means none has been assigned yet, so a surface that already has an
            // order keeps it when it is re-parented. A new one takes the highest Order among the
            // parent's IOrderedObject children plus one.
            if (_order == -1 && _parent!=null)
            {
                Order = _parent.getChildsCast<IOrderedObject>().Max(x => x.Order)+1;
            }
        }

        #region IEvaporationSurface Members

        public double Square
        {
            get
            {
                return this._Square;
            }

            set
            {
                this._Square = value;
            }
        }

        public double Mass
        {
            get
            {
                return this._Mass;
            }

            set
            {
                this._Mass = value;
            }
        }

        public double Tvaporing
        {
            get
            {
                return this._Tvaporing;
            }

            set
            {
                this._Tvaporing = value;
            }
        }

        public double Mvapor
        {
            get
            {
                return this._Mvapor;
            }

            set
            {
                this._Mvapor = value;
            }
        }

        #endregion

        #region IImagedObject Members

        public string ImageName
        {
            get
            {
                return "EvaporationSurface.png";
            }
        }

        #endregion

        #region IOrderedObject Members

        public int Order
        {
            get
            {
                return _order;
            }
            set
            {
                _order = value;
            }
        }

        #endregion
    }
}
