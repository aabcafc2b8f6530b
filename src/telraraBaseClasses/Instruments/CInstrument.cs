/*
 * Base for user-facing tools. A subclass names main-window controls, a tooltip key and a hot key
 * in initialize(). The instrument controller then links the named controls; from then on clicks
 * call select(), and each change of the enabled flag, tooltip or hot key is pushed to the linked
 * controls. Subclasses override select() for the action and onCursorChanged() to recompute
 * availability.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using telrara.Buses;
using telrara.Model;
using telrara.Objects;

namespace telrara.Instruments
{
    /// <summary>
    /// Базовый инструмент: имена управляющих элементов главного окна, подсказка, горячая клавиша,
    /// доступность и выбор (щелчок по привязанному элементу вызывает select()).
    /// </summary>
    public abstract class CInstrument : IInstrument
    {
        protected IModel _model;
        /// <summary>
        /// Starts true, so an instrument with no availability logic stays enabled.
        /// </summary>
        protected bool _isEnabled = true;
        private readonly List<string> _componentNames = new List<string>();
        /// <summary>
        /// Linked controls are kept so they receive later state updates; any object is accepted,
        /// but only FrameworkElements are updated.
        /// </summary>
        private readonly List<object> _controls = new List<object>();
        private string _toolTip = string.Empty;
        private string _hotKeyToolTip = string.Empty;

        public IModel? Model
        {
            get { return _model; }
            set { _model = value; }
        }

        public virtual void initialize()
        {
            if (_model == null) _model = ParameterBus.getParameter<IModel>("Model", null);
        }

        protected void addComponentName(string controlName)
        {
            if (!_componentNames.Contains(controlName)) _componentNames.Add(controlName);
        }

        public string[] getComponentNames()
        {
            return _componentNames.ToArray();
        }

        /// <summary>
        /// Подсказка: ключ ресурса telrara.Properties.Resources или готовый текст.
        /// </summary>
        protected void setToolTip(string toolTip)
        {
            _toolTip = toolTip ?? string.Empty;
            // Before any control is linked the value is only stored; linkWithControl() applies it
            // later.
            if (_controls.Count > 0) updateControls();
        }

        public string getToolTip()
        {
            return _toolTip;
        }

        protected void setHotKeyToolTip(string hotKey)
        {
            _hotKeyToolTip = hotKey ?? string.Empty;
            if (_controls.Count > 0) updateControls();
        }

        public string getHotKeyToolTip()
        {
            return _hotKeyToolTip;
        }

        /// <summary>
        /// Текст подсказки для показа пользователю.
        /// </summary>
        public string getToolTipText()
        {
            // The tooltip is first tried as a resource key and otherwise shown verbatim; e.g. a
            // key with no resource and hot key Ctrl+Z gives the key text followed by (Ctrl+Z).
            string text = string.IsNullOrEmpty(_toolTip) ? string.Empty : Properties.Resources.ResourceManager.GetString(_toolTip) ?? _toolTip;
            return string.IsNullOrEmpty(_hotKeyToolTip) ? text : $"{text} ({_hotKeyToolTip})";
        }

        protected IObject getCurrentObject()
        {
            return _model?.Cursor?.Object;
        }

        public virtual void linkWithControl(object control)
        {
            // Repeated links are ignored, so the same control does not get a second Click handler
            // from here.
            if (control == null || _controls.Contains(control)) return;
            _controls.Add(control);
            if (control is MenuItem menuItem) menuItem.Click += (s, e) => select();
            else if (control is ButtonBase button) button.Click += (s, e) => select();
            updateControls();
        }

        public virtual void select()
        {
        }

        public virtual void onCursorChanged()
        {
        }

        public virtual void UpdateState()
        {
            onCursorChanged();
        }

        public virtual void setEnabled(bool isEnabled)
        {
            _isEnabled = isEnabled;
            if (_controls.Count > 0) updateControls();
        }

        public bool getEnabled()
        {
            return _isEnabled;
        }

        private void updateControls()
        {
            foreach (object control in _controls)
            {
                if (control is not FrameworkElement element) continue;
                // If called off the UI thread, the whole update is reposted to the dispatcher of
                // the first such control, and this pass stops.
                if (!element.Dispatcher.CheckAccess())
                {
                    element.Dispatcher.BeginInvoke(new System.Action(updateControls));
                    return;
                }
                element.IsEnabled = _isEnabled;
                string toolTip = getToolTipText();
                // An empty tooltip text leaves whatever tooltip the control already has.
                if (!string.IsNullOrEmpty(toolTip)) element.ToolTip = toolTip;
                // Menu items also display the hot key text beside the item.
                if (element is MenuItem menuItem) menuItem.InputGestureText = _hotKeyToolTip;
            }
        }
    }
}
