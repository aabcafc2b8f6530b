/*
 * Holds the model and the control names shared by all views. The controller sets Model before
 * calling initialize, so the ParameterBus lookup there is only a fallback. The hooks do nothing by
 * default, and isCreatable returns false, so a subclass that does not override it is never
 * created.
 */
using System.Collections.Generic;

using telrara.Buses;
using telrara.Model;
using telrara.Objects;

namespace telrara.Views
{
    /// <summary>
    /// Базовое представление: связывается с элементами главного окна по именам и обновляется по сообщениям.
    /// Контроллер представлений создаёт только те, у которых isCreatable() истинно.
    /// </summary>
    public abstract class CView
    {
        protected IModel _model;
        private readonly List<string> _componentNames = new List<string>();

        public IModel Model
        {
            get { return _model; }
            set { _model = value; }
        }

        public virtual void initialize()
        {
            // A model set through Model is kept; only a null one is replaced by the "Model"
            // parameter.
            if (_model == null) _model = ParameterBus.getParameter<IModel>("Model", null);
        }

        protected void addComponentName(string controlName)
        {
            // Duplicate names are ignored, so each control is looked up and linked once.
            if (!_componentNames.Contains(controlName)) _componentNames.Add(controlName);
        }

        public string[] getComponentNames()
        {
            return _componentNames.ToArray();
        }

        public virtual bool isCreatable()
        {
            return false;
        }

        public virtual void linkWithControl(object control)
        {
        }

        public virtual void update()
        {
        }

        public virtual void onCursorChanged()
        {
        }

        protected IObject getCurrentObject()
        {
            // Null when there is no model, no cursor, or no object under the cursor.
            return _model?.Cursor?.Object;
        }
    }
}
