/*
 * Presents several objects as one editable object. It keeps a property only when every member has
 * a property of the same name and value type, wrapping those matches in a CGroupProperty. Reads
 * come from the first member's property, while writes and parses go to every member. The only
 * value read from all members is IsUndefinedState, which reports when their texts differ, in which
 * case the group shows an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace telrara.Objects
{
    /// <summary>
    /// Группа выделенных объектов. Её свойства - общие свойства всех объектов группы: изменение применяется ко всем,
    /// IsUndefinedState - значения различаются.
    /// </summary>
    public class CGroupObject : CObject
    {
        /// <summary>
        /// A snapshot taken at construction, so later changes to the source sequence do not affect
        /// the group.
        /// </summary>
        private readonly IObject[] _objects;

        public CGroupObject(IEnumerable<IObject> objects)
        {
            _objects = objects.ToArray();
            // An empty group gets no properties.
            if (_objects.Length == 0) return;
            foreach (IProperty p in _objects[0].getProperties())
            {
                // For example, with three objects where one lacks "Color", the match list has two
                // entries and "Color" is left out.
                IProperty[] same = _objects.Select(o => o.getProperty(p.Name)).Where(x => x != null && x.ValueType == p.ValueType).ToArray()!;
                if (same.Length == _objects.Length) addProperty(new CGroupProperty(this, same));
            }
        }

        public IObject[] getObjects() => _objects;

        public override string getDefaultName() => "Группа объектов";

        private sealed class CGroupProperty : IProperty
        {
            private readonly IProperty[] _items;
            private readonly IProperty _first;

            public CGroupProperty(IObject group, IProperty[] items)
            {
                LinkedObject = group;
                _items = items;
                _first = items[0];
            }

            /// <summary>
            /// Uses the non-short-circuit &amp;, so every member is still set after one fails. The
            /// result is true only if all members succeed.
            /// </summary>
            private bool all(Func<IProperty, bool> action) => _items.Aggregate(true, (ok, p) => action(p) & ok);
            private void each(Action<IProperty> action) { foreach (IProperty p in _items) action(p); }

            public string Name => _first.Name;
            public string DisplayName { get => _first.DisplayName; set => each(p => p.DisplayName = value); }
            public string ToolTip { get => _first.ToolTip; set => each(p => p.ToolTip = value); }
            public string ToolTipEx { get => _first.ToolTipEx; set => each(p => p.ToolTipEx = value); }
            public string Category { get => _first.Category; set => each(p => p.Category = value); }
            public int Order { get => _first.Order; set => each(p => p.Order = value); }
            /// <summary>
            /// A group property is visible only if every member is visible, and read-only if any
            /// member is.
            /// </summary>
            public bool IsVisible { get => _items.All(p => p.IsVisible); set => each(p => p.IsVisible = value); }
            public bool IsReadOnly { get => _items.Any(p => p.IsReadOnly); set => each(p => p.IsReadOnly = value); }
            public bool isAffectsTheResult { get => _first.isAffectsTheResult; set => each(p => p.isAffectsTheResult = value); }
            public bool isInReport { get => _first.isInReport; set => each(p => p.isInReport = value); }
            public string MeasureUnit { get => _first.MeasureUnit; set => each(p => p.MeasureUnit = value); }
            public string Format { get => _first.Format; set => each(p => p.Format = value); }
            public double WidthEditField { get => _first.WidthEditField; set => each(p => p.WidthEditField = value); }
            public double MinWidthEditField { get => _first.MinWidthEditField; set => each(p => p.MinWidthEditField = value); }
            public string? EditorType { get => _first.EditorType; set => each(p => p.EditorType = value); }
            public object Tag { get => _first.Tag; set => each(p => p.Tag = value); }
            public IObject LinkedObject { get; }
            public Type ValueType => _first.ValueType;
            /// <summary>
            /// Values are compared through ToString, so members whose values print the same text
            /// count as equal.
            /// </summary>
            public bool IsUndefinedState => _items.Select(p => p.ToString()).Distinct().Count() > 1;
            public TextWrapping TextWrapping => _first.TextWrapping;
            public bool AcceptsReturn => _first.AcceptsReturn;
            public Action<object> OnChange { get => _first.OnChange; set => each(p => p.OnChange = value); }
            public Action<object> OnChangedByUser { get => _first.OnChangedByUser; set => each(p => p.OnChangedByUser = value); }
            public bool setValue(object? value) => all(p => p.setValue(value));
            /// <summary>
            /// Returns the first member's value even when the members' values differ.
            /// </summary>
            public object? getValueAsObject() => _first.getValueAsObject();
            public bool parse(string str) => all(p => p.parse(str));
            public bool parseWithCheckSetMemento(string str) => all(p => p.parseWithCheckSetMemento(str));
            /// <summary>
            /// Reports the first non-empty parse error among the members, or an empty string if
            /// there is none.
            /// </summary>
            public string GetParseError() => _items.Select(p => p.GetParseError()).FirstOrDefault(e => !string.IsNullOrEmpty(e)) ?? string.Empty;
            public void onValueChangedByUser() => each(p => p.onValueChangedByUser());
            public string ToFormattedString() => IsUndefinedState ? string.Empty : _first.ToFormattedString();
            public override string ToString() => IsUndefinedState ? string.Empty : _first.ToString()!;
        }
    }
}
