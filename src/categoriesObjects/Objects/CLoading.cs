/*
 * Defines the base for loadings that sit in a placement or a composite loading. It holds a
 * description, an enabled flag, an order number and the computed PUE/FZ classes, plus two LaTeX
 * buffers that subclasses fill in CalculateCategory, UpdateClassPUE and UpdateClassFZ. Reset sets
 * both classes back to unknown and empties the buffers, and it runs at the end of initialize.
 * Changing IsEnabled cascades to deactivatable children. Attaching to a parent copies the parent's
 * disabled state and assigns the next order number. LatexCode defers to an enclosing composite
 * loading when there is one.
 */
using System;
using System.Linq;
using System.Text;
using telrara.Buses;
using telrara.Common;
using telrara.Exceptions;
using telrara.Objects;
using categories.BaseClasses;
using categories.Properties;
using LaTeX;

namespace categories.Objects
{
    public abstract class CLoading : CObject, ILoading
    {
        #region PROPERTIES

        protected string _Description = string.Empty;
        protected bool _IsEnabled = true;
        protected TClassPUE _ClassPUE;
        protected TClassFZ _ClassFZ;

        /// <summary>
        /// Subclasses append paragraphs to these buffers, and the text builds up across calls until
        /// Reset or a failed UpdateCategory clears it.
        /// </summary>
        protected StringBuilder _latexCategory = new StringBuilder();
        protected StringBuilder _latexClassPUE = new StringBuilder();

        /// <summary>
        /// -1 marks "not yet ordered". afterSetParent replaces it, and it is left unchanged once
        /// set.
        /// </summary>
        protected int _order = -1;
        #endregion

        #region COLLECTIONS
        #endregion

        #region CONST

        public CLoading()
        {
        }

        public CLoading(string name)
        {
            _name = name;
        }

        public override void initialize()
        {
            base.initialize();

            #region INITIALIZATION PROPERTIES

            var pDescription = new CTextProperty("Description", this, "_Description");
            pDescription.DisplayName = Resources.Description;
            pDescription.Category = "00_Identification";
            pDescription.WidthEditField = 200;
            addProperty(pDescription);

            var pIsEnabled = new CBoolProperty("IsEnabled", this, "_IsEnabled");
            pIsEnabled.IsVisible = false;
            pIsEnabled.isAffectsTheResult = true;
            addProperty(pIsEnabled);

            var pOrder = new CIntProperty("Order", this, "_order");
            pOrder.Category = "Order"; pOrder.DisplayName = "Order"; pOrder.IsVisible = false;
            addProperty(pOrder);

            #endregion

            // Runs last, so the classes start as unknown and the buffers start empty. Because
            // Reset is virtual, a subclass override runs here too.
            Reset();
        }

        #endregion

        #region OVERRIDES
        public string Description
        {
            get { return _Description; }
            set { setPropertyValue("Description",value); }
        }

        /// <summary>
        /// A placement is preferred over a composite loading. If neither is found, the result is
        /// null.
        /// </summary>
        public override IObject castToParent(IObject obj)
        {
            return (IObject)obj.getObject<IPlacement>()
                   ?? (IObject) obj.getObject<ICompositeLoading>();
        }

        public bool IsEnabled
        {
            get
            {
                return _IsEnabled;
            }
            set
            {
                _IsEnabled = value;
                // Each child's notifications are muted while it is switched and then restored to
                // their previous state, so the children raise no messages of their own.
                foreach (var child in getChildsCast<IDeactivatableObject>())
                {
                    var oldValueLocal = child.IsChangeNotificationEnabled;
                    child.IsChangeNotificationEnabled = false;
                    child.IsEnabled = value;
                    child.IsChangeNotificationEnabled = oldValueLocal;
                }

                if (IsChangeNotificationEnabled)
                {
                    // The payload here is the IsEnabled property object, not the loading itself.
                    MessageBus.sendMessage((int)telrara.Info.MessageCode.OBJECT_PROPERTY_CHANGED, getProperty("IsEnabled"));
                }
            }
        }

        /// <summary>
        /// This can only disable. A disabled loading attached to an enabled parent stays disabled.
        /// It writes the field, so children are not cascaded and no message is sent.
        /// </summary>
        public void CheckDeactivatedAfterSetParent()
        {
            if (_parent is IDeactivatableObject parent && !parent.IsEnabled)
            {
                _IsEnabled = false;
            }
        }

        public override void afterSetParent()
        {
            base.afterSetParent();

            CheckDeactivatedAfterSetParent();

            // Runs only while the order is unset. The new order is the highest Order among the
            // parent's children of exactly the same runtime type, plus 1. For example, siblings at
            // 0 and 3 give 4.
            if (_order == -1 && _parent != null) Order = _parent.getChildsCast<IOrderedObject>().Where(x=>x.GetType() == GetType()).Max(x => x.Order) + 1;
        }

        public string LatexCode
        {
            get
            {
                // If a composite loading is found for this object, its text is returned instead,
                // so every member of a composite reports that composite's text. Otherwise the
                // result is the category text followed by the PUE-class text.
                switch (this.getObjectCast<ICompositeLoading>())
                {
                    case ICompositeLoading parent:
                        return parent.LatexCode;
                    default:
                        return LatexCode_Category + LatexCode_ClassPUE;
                } 
            }
        }

        public string LatexCode_Category => _latexCategory.ToString();

        public string LatexCode_ClassPUE => _latexClassPUE.ToString();


        public void UpdateCategory(IPlacement placement)
        {
            try
            {
                // If the calculation fails, the partial category text is cleared and the exception
                // is rethrown unchanged.
                CalculateCategory(placement);
            }
            catch (Exception)
            {
                _latexCategory.Clear();
                throw;
            }
        }

        /// <summary>
        /// Reset calculated properties
        /// </summary>
        public virtual void Reset()
        {
            ClassPUE = TClassPUE.cpUnknown;
            ClassFZ = TClassFZ.czUnknown;

            _latexCategory.Clear();
            _latexClassPUE.Clear();
        }
        /// <summary>
        /// Adding or removing a child broadcasts a change for this loading.
        /// </summary>
        protected override void afterAddChild(IObject c)
        {
            MessageBus.sendMessage((int)telrara.Info.MessageCode.OBJECT_PROPERTY_CHANGED, this);
        }

        public override void afterRemoveChild()
        {
            MessageBus.sendMessage((int)telrara.Info.MessageCode.OBJECT_PROPERTY_CHANGED, this);
        }
        #endregion

        #region CCALCULATIONMODULE INTERFACE
        /// <summary>
        /// Plain accessor with no notification. afterSetParent uses it to assign the next number.
        /// </summary>
        public int Order
        {
            get { return _order; }
            set { _order = value; }
        }
        #endregion

        #region ILoading INTERFACE
        protected abstract void CalculateCategory(IPlacement placement);
        public abstract void UpdateClassPUE(IPlacement placement);
        public abstract void UpdateClassFZ(IPlacement placement);
        public abstract string ImageName { get; }

        public TClassPUE ClassPUE { get => _ClassPUE; set => _ClassPUE = value; }
        public TClassFZ ClassFZ { get => _ClassFZ; set => _ClassFZ = value; }
        #endregion
    }
}
