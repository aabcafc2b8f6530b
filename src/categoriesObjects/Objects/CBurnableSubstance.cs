/*
 * Defines the base for burnable substances. It stores a lower heating value H, a mass burning rate
 * psi and a critical radiant flux density q, and registers each as an editable, reported property
 * in initialize. The getters record each read and refuse values still undefined (NaN). LatexCode
 * lists where the substance is used. It gets that list from the static Dependences recursion,
 * which follows UsingObjects down to outdoor installations or containing objects and expands
 * composite loadings into their containers. The names the getters pass to CheckProperty must match
 * the names registered in initialize, or the NaN check finds no property and is skipped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using telrara.Buses;
using telrara.Common;
using telrara.Objects;
using categories.BaseClasses;
using categories.Objects.AdditionalCalculation;
using categories.Properties;
using LaTeX;
using telrara.Objects.Properties;

namespace categories.Objects
{
    public abstract class CBurnableSubstance : CSubstance, IBurnableSubstance
    {
        /// <summary>
        /// Objects that use this substance. Dependences starts its walk here, and because this is a
        /// set, registering the same user twice keeps only one entry.
        /// </summary>
        public HashSet<IObjectWithSubstance> UsingObjects { get; set; } = new HashSet<IObjectWithSubstance>();

        public CBurnableSubstance()
            {
		    }

        /// <summary>
        /// Sets H and q straight into their fields. psi keeps the default 0 until it is assigned or
        /// edited.
        /// </summary>
        public CBurnableSubstance(string name, double lowerHeatingValue, double criticalDensityOfTheIncidentRadiantFlux) :
            base(name)
        {
            _H = lowerHeatingValue;
            _q = criticalDensityOfTheIncidentRadiantFlux;
        }

        #region PROPERTIES

        protected double _H;
        /// <summary>
        /// Backs the hidden IsHCalculated property, which is handed to the H property as its
        /// companion flag.
        /// </summary>
        protected bool _IsHCalculated;

        protected double _psi;
        protected double _q;

        #endregion

        #region COLLECTIONS
        #endregion

        #region CONST

        public override void initialize()
        {
            base.initialize();

            #region INITIALIZATION PROPERTIES

            var pIsHCalculated = new CBoolProperty("IsHCalculated", this, "_IsHCalculated");
            pIsHCalculated.IsVisible = false;
            pIsHCalculated.isAffectsTheResult = true;
            // A user toggle is broadcast as OBJECT_PROPERTY_CHANGED with the substance itself as
            // the payload.
            pIsHCalculated.OnChangedByUser = _ => MessageBus.sendMessage((int)telrara.Info.MessageCode.OBJECT_PROPERTY_CHANGED, this);
            addProperty(pIsHCalculated);

            // H is bound to the flag property created just above, so pIsHCalculated has to exist
            // before this line.
            var pH = new CDoublePropertyWithAdditionalCalculation<CLowerHeatingValueCalculation>("H", this, "_H", pIsHCalculated);
            pH.DisplayName = Resources.LowerHeatingValue;
            pH.Category = "01_Substance";
            pH.Format = "0.###";
            pH.MeasureUnit = telrara.Properties.Resources.muMJPerKg;
            pH.MinValue = 0.001;
            pH.isAffectsTheResult = true;
            pH.isInReport = true;
            addProperty(pH);

            var psi = new CDoubleProperty("psi", this, "_psi");
            psi.DisplayName = Resources.MassBurningRate;
            psi.Category = "01_Substance";
            psi.isInReport = true;
            psi.Format = "0.###";
            psi.MeasureUnit = telrara.Properties.Resources.muKgPerM2s;
            psi.MinValue = 1E-6;
            psi.isAffectsTheResult = true;
            addProperty(psi);

            // Unlike H (at least 0.001) and psi (at least 1E-6), q gets no MinValue here.
            var q = new CDoubleProperty("q", this, "_q");
            q.DisplayName = Resources.CriticalDensityOfTheIncidentRadiantFlux;
            q.Category = "01_Substance";
            q.Format = "0.##";
            q.MeasureUnit = telrara.Properties.Resources.mukVattPerM2;
            q.isAffectsTheResult = true;
            addProperty(q);
            #endregion
        }

        #endregion

        #region METHODS

        /// <summary>
        /// The getter records the read through UseProperty and then throws
        /// PropertyIsNotDefinedException if _H is NaN. The setter writes the field directly,
        /// without setPropertyValue and without any change message.
        /// </summary>
        public double H
        {
            get
            {
                UseProperty("H");
                CheckProperty("H");
                return _H;
            }
            set
            {

                _H = value;
            }
        }
        public bool IsHCalculated => _IsHCalculated;
        public double psi
        {
            get
            {
                UseProperty("psi");
                CheckProperty("psi");
                return _psi;
            }
            set
            {
                _psi = value;
            }
        }
        public double q
        {
            get
            {
                UseProperty("q");
                CheckProperty("q");
                return _q;
            }
            set
            {
                _q = value;
            }
        }

        /// <summary>
        /// Filters checkLst in place so that it keeps only the names whose double property holds
        /// NaN, and returns false if any are left. Names that do not resolve to a CDoubleProperty
        /// are dropped. For example, ["H","psi","q"] with only psi undefined becomes ["psi"] and
        /// the method returns false. An empty list returns true. i advances only when an entry is
        /// kept, because RemoveAt shifts the next name into slot i.
        /// </summary>
        public bool CheckProperties(ref List<string> checkLst)
        {
            var result = true;
            for (var i = 0; i < checkLst.Count;)
            {
                var val = getProperty(checkLst[i]) as CDoubleProperty;
                if (val != null && double.IsNaN(val.getValue()))
                {
                    result = false;
                    i++;
                }
                else
                {
                    checkLst.RemoveAt(i);
                }
            }

            return result;
        }
        /// <summary>
        /// Throws only when the name resolves to a double property holding NaN. An unknown name, or
        /// a property of another type, passes silently.
        /// </summary>
        protected void CheckProperty(string propName)
        {
            var prop = getProperty(propName) as CDoubleProperty;
            if (prop != null && double.IsNaN(prop.getValue()))
                throw new telrara.Exceptions.PropertyIsNotDefinedException(prop);
        }
        #endregion

        #region ISubstance INTERFACE
        /// <summary>
        /// Leaves every stored value unchanged.
        /// </summary>
        public void Reset()
        {
        }
        public string LatexCode
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                // Pairs each using object with its name path, joined by ". " along
                // GetParentObjectsChain. Sorting on the bool puts objects that are not outdoor
                // installations first (false sorts before true). Within each group the entries are
                // ordered alphanumerically by path.
                var collection = Dependences(this)
                    .Select(x => new KeyValuePair<IObject, string>(x, string.Join(". ", x.GetParentObjectsChain().Select(o => o.Name)))).OrderBy(x => x.Key is IOutdoorInstallation).ThenBy(x => x.Value, new AlphanumericStringComparer());

                if (collection.Any())
                {
                    sb.AddParagraph($@"\textbf{{«{SubstanceName.ToLatexValidString()}» обращается в следующих помещениях и наружных установках:}}");
                    foreach (var entry in collection)
                    {
                        // Each entry becomes an \href whose target carries the object's id and
                        // whose text is its escaped name path.
                        sb.AddParagraph($@"\href{{app://object/{entry.Key.getId()}}}{{{entry.Value.ToLatexValidString()}}}");
                    }
                }
                else
                {
                    // Reached when Dependences yields nothing, for example when UsingObjects is
                    // empty.
                    sb.AddParagraph($@"«{SubstanceName.ToLatexValidString()}» в проекте не используется.");
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Sends the same OBJECT_PROPERTY_CHANGED message as the IsHCalculated handler in
        /// initialize.
        /// </summary>
        private void HiCalculatedByUser(object c)
        {
            MessageBus.sendMessage((int)telrara.Info.MessageCode.OBJECT_PROPERTY_CHANGED, this);
        }
        #endregion

        #region STATIC
        /// <summary>
        /// Maps an object to the places it counts as used. A substance yields the union over its
        /// users, and an outdoor installation yields itself. Any other object yields its parent,
        /// unless that parent is a composite loading, in which case the containers using that
        /// composite are resolved instead. For example, a substance used by one loading inside a
        /// placement yields {placement}. Two loadings in the same placement still yield one entry,
        /// because the result is a set.
        /// </summary>
        internal static HashSet<IObject> Dependences(IObject obj)
        {
            switch (obj)
            {
                case IBurnableSubstance substance:
                    return new HashSet<IObject>(substance.UsingObjects.SelectMany(x => Dependences(x)));
                case IOutdoorInstallation _:
                    return new HashSet<IObject>(new IObject[] {obj});
                default:
                    var parent = obj.getParent();
                    switch (parent)
                    {
                        case ICompositeLoading cLoading:
                            return new HashSet<IObject>(cLoading.UsingContainers.SelectMany(x => Dependences(x)));
                        default:
                            return new HashSet<IObject>(new IObject[] {parent});
                    }
            }
        }
        #endregion
    }
}
