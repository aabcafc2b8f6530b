/*
 * Defines the concrete property types. Each one is bound to a named field of its linked object,
 * and each defines how its value is written to and read from text. Simple types mostly set
 * presentation defaults. Combo-box, link, multi-select and resource types override valueToString,
 * tryParse or parse to use compact text formats such as "id,name" or "key|path". Link properties
 * that cannot resolve an id while parsing keep it and resolve it later in restoreLinks, using an
 * id lookup function supplied by the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace telrara.Objects
{
    public class CDoubleProperty : CLimitedProperty<double>, IDoubleProperty
    {
        public CDoubleProperty() { }

        /// <summary>
        /// Null text arguments become empty strings, and DisplayName falls back to name. A NaN
        /// minValue leaves MinValue unset. init runs last, so it can override any of these
        /// settings.
        /// </summary>
        public CDoubleProperty(string name, IObject linkedObject, string fieldName, Action<CDoubleProperty> init = null,
            string displayName = null, string toolTip = null, string category = null, string format = null, string measureUnit = null,
            double minValue = double.NaN, bool isVisible = true, bool isAffectsTheResult = false) : base(name, linkedObject, fieldName)
        {
            DisplayName = displayName ?? name;
            ToolTip = toolTip ?? string.Empty;
            Category = category ?? string.Empty;
            Format = format ?? string.Empty;
            MeasureUnit = measureUnit ?? string.Empty;
            if (!double.IsNaN(minValue)) MinValue = minValue;
            IsVisible = isVisible;
            this.isAffectsTheResult = isAffectsTheResult;
            init?.Invoke(this);
        }

        public CDoubleProperty(string name, IObject linkedObject, GetValueHandler getter, SetValueHandler setter, string fieldName,
            ValidateValueHandler validator, PropertyStateHandler state) : base(name, linkedObject, getter, setter, fieldName, validator, state) { }

        /// <summary>
        /// Binds to the field named "_" followed by name, for example "Width" → "_Width", so the
        /// field must follow that naming pattern.
        /// </summary>
        public CDoubleProperty(string name, IObject linkedObject, ref double field) : this(name, linkedObject, "_" + name) { }
    }

    /// <summary>
    /// Целое свойство; поле может быть и перечислением (значение хранится как номер члена).
    /// </summary>
    public class CIntProperty : CLimitedProperty<int>
    {
        public CIntProperty() { }

        /// <summary>
        /// Same defaults as the double version: a null category becomes empty, DisplayName falls
        /// back to name, and init runs last.
        /// </summary>
        public CIntProperty(string name, IObject linkedObject, string fieldName, Action<CIntProperty> init = null,
            string category = null, string displayName = null, bool isVisible = true) : base(name, linkedObject, fieldName)
        {
            Category = category ?? string.Empty;
            DisplayName = displayName ?? name;
            IsVisible = isVisible;
            init?.Invoke(this);
        }

        public CIntProperty(string name, IObject linkedObject, ref int field) : this(name, linkedObject, "_" + name) { }
    }

    public class CBoolProperty : CProperty<bool>, IBoolProperty
    {
        public CBoolProperty() { }

        public CBoolProperty(string name, IObject linkedObject, string fieldName, Action<CBoolProperty> init = null,
            bool isVisible = true, bool isAffectsTheResult = false) : base(name, linkedObject, fieldName)
        {
            IsVisible = isVisible;
            this.isAffectsTheResult = isAffectsTheResult;
            init?.Invoke(this);
        }

        public CBoolProperty(string name, IObject linkedObject, ref bool field) : this(name, linkedObject, "_" + name) { }
    }

    public class CStringProperty : CProperty<string>
    {
        public CStringProperty() { }

        public CStringProperty(string name, IObject linkedObject, string fieldName, Action<CStringProperty> init = null)
            : base(name, linkedObject, fieldName) => init?.Invoke(this);

        public CStringProperty(string name, IObject linkedObject, ref string field) : this(name, linkedObject, "_" + name) { }
    }

    /// <summary>
    /// Многострочный текст.
    /// </summary>
    public class CTextProperty : CLimitedProperty<string>
    {
        public CTextProperty() { }

        public CTextProperty(string name, IObject linkedObject, string fieldName, Action<CTextProperty> init = null)
            : base(name, linkedObject, fieldName) => init?.Invoke(this);

        /// <summary>
        /// Lets the editor accept line breaks in the text.
        /// </summary>
        public override bool AcceptsReturn => true;
    }

    /// <summary>
    /// Выбор из списка: поле типа KeyValuePair&lt;string,int&gt; (текст, номер); в файле хранится текст.
    /// </summary>
    public class CComboBoxProperty : CProperty<KeyValuePair<string, int>>, IComboBoxProperty
    {
        public CComboBoxProperty() { }

        public CComboBoxProperty(string name, IObject linkedObject, string fieldName, Action<CComboBoxProperty> init = null)
            : base(name, linkedObject, fieldName) => init?.Invoke(this);

        /// <summary>
        /// Maps the display text of each option to its number.
        /// </summary>
        public Dictionary<string, int> Items { get; set; } = new Dictionary<string, int>();

        public override bool setValue(object? value)
        {
            // An int or enum is matched to the item with the same number, and a null Key means no
            // match. For example, with {"Low":0,"High":1}, setValue(1) stores ("High",1). Any
            // other value goes to the base setValue.
            if ((value is int || value is Enum) && Items.FirstOrDefault(x => x.Value == Convert.ToInt32(value)) is var item && item.Key != null)
                return setValue(item);
            return base.setValue(value);
        }

        /// <summary>
        /// Only the text is written, so the stored number always comes from Items.
        /// </summary>
        protected override string valueToString(KeyValuePair<string, int> value) => value.Key ?? string.Empty;

        protected override bool tryParse(string str, out KeyValuePair<string, int> value)
        {
            // Parsing tries three steps: an exact key, then the current name for an old saved
            // text, then a number. For example, "1" gives ("High",1) when no key "1" exists. If
            // the old-name mapping returns a text that is not in Items, parsing falls through to
            // the number step.
            string key = Items.ContainsKey(str) ? str : FormerlySerializedAsAttribute.getActualName(str);
            if (key != null && Items.TryGetValue(key, out int number))
            {
                value = new KeyValuePair<string, int>(key, number);
                return true;
            }
            value = default;
            if (!int.TryParse(str, out int i)) return false;
            value = Items.FirstOrDefault(x => x.Value == i);
            return value.Key != null;
        }
    }

    /// <summary>
    /// Множественный выбор объектов: поле Dictionary&lt;string, object&gt; (ключ - идентификатор объекта, значение - объект).
    /// Объекты по ключам восстанавливает сам владелец после загрузки.
    /// </summary>
    public class CComboBoxMultiProperty : CProperty<Dictionary<string, object>>
    {
        public CComboBoxMultiProperty() { }
        public CComboBoxMultiProperty(string name, IObject linkedObject, string fieldName) : base(name, linkedObject, fieldName) { }

        /// <summary>
        /// Stores a copy, so later changes to the caller's dictionary do not affect it; null
        /// becomes an empty dictionary.
        /// </summary>
        public override bool setValue(Dictionary<string, object> value) =>
            base.setValue(value == null ? new Dictionary<string, object>() : new Dictionary<string, object>(value));

        protected override string valueToString(Dictionary<string, object> value) => value == null ? string.Empty : string.Join(";", value.Keys);

        protected override bool tryParse(string str, out Dictionary<string, object> value)
        {
            // Keeps keys only, with null objects. Distinct removes repeated keys, so "a;b;a" gives
            // {a, b}.
            value = str.Split(';', StringSplitOptions.RemoveEmptyEntries).Distinct().ToDictionary(k => k, k => (object)null!);
            return true;
        }

        /// <summary>
        /// Shows an object's name where the object has been filled in, and the key otherwise.
        /// </summary>
        public override string ToFormattedString() =>
            string.Join(", ", getValue()?.Select(x => (x.Value as IObject)?.ObviousName ?? x.Key) ?? Enumerable.Empty<string>());
    }

    /// <summary>
    /// Ссылка на объект; в файле хранится "идентификатор,имя", объект находится после загрузки (restorePointers).
    /// </summary>
    public class CLinkProperty : CProperty<IObject>
    {
        private string? _pendingId;

        public CLinkProperty() { }
        public CLinkProperty(string name, IObject linkedObject, string fieldName) : base(name, linkedObject, fieldName) { }

        public string LastParsedValueObjectName { get; private set; } = string.Empty;

        /// <summary>
        /// The format is "id,name", where the name is the object's ObviousName.
        /// </summary>
        protected override string valueToString(IObject value) => value == null ? string.Empty : value.getId() + "," + value.ObviousName;

        public override string ToFormattedString() => getValue()?.ObviousName ?? string.Empty;

        public override bool parse(string str)
        {
            _parseError = string.Empty;
            // Blank text clears the link.
            if (string.IsNullOrWhiteSpace(str)) return setValue((IObject)null!);
            // The split is limited to two parts, so commas inside the name stay in pair[1].
            string[] pair = str.Split(',', 2);
            LastParsedValueObjectName = pair.Length > 1 ? pair[1] : string.Empty;
            // No lookup is made while loading; an id that cannot be resolved is kept pending, and
            // parse still returns true.
            IObject? obj = IsLoading ? null : _linkedObject?.Model?.getObjectById(pair[0]);
            if (obj != null) return setValue(obj);
            _pendingId = pair[0];
            return true;
        }

        /// <summary>
        /// The pending id is cleared even when it cannot be resolved, so a later call does nothing
        /// and the value stays unchanged.
        /// </summary>
        protected override void restoreLinks(Func<string, IObject?> getObjectById)
        {
            if (_pendingId == null) return;
            IObject? obj = getObjectById(_pendingId);
            _pendingId = null;
            if (obj != null) setValue(obj);
        }
    }

    public class CComboBoxLinkProperty : CLinkProperty
    {
        public CComboBoxLinkProperty() { }
        public CComboBoxLinkProperty(string name, IObject linkedObject, string fieldName) : base(name, linkedObject, fieldName) { }

        /// <summary>
        /// Список вариантов (отображаемое имя, объект).
        /// </summary>
        public Func<List<KeyValuePair<string, object>>> GetItemsFunction { get; set; }
    }

    /// <summary>
    /// Ссылка на свойство другого объекта; в файле хранится "идентификатор объекта,имя свойства".
    /// </summary>
    public class CLinkToPropertyProperty : CProperty<IProperty>
    {
        private string? _pending;

        public CLinkToPropertyProperty() { }
        public CLinkToPropertyProperty(string name, IObject linkedObject, string fieldName) : base(name, linkedObject, fieldName) { }

        public string LastParsedStr { get; private set; } = string.Empty;

        /// <summary>
        /// The format is "objectId,propertyName"; an object that has no linked object writes an
        /// empty id.
        /// </summary>
        protected override string valueToString(IProperty value) =>
            value == null ? string.Empty : (value.LinkedObject?.getId() ?? string.Empty) + "," + value.Name;

        public override string ToFormattedString() => getValue()?.DisplayName ?? string.Empty;

        /// <summary>
        /// Works like CLinkProperty.parse, except that the whole text is kept pending and also
        /// stored in LastParsedStr.
        /// </summary>
        public override bool parse(string str)
        {
            _parseError = string.Empty;
            LastParsedStr = str ?? string.Empty;
            if (string.IsNullOrWhiteSpace(str)) return setValue((IProperty)null!);
            IProperty? property = IsLoading ? null : find(str, id => _linkedObject?.Model?.getObjectById(id));
            if (property != null) return setValue(property);
            _pending = str;
            return true;
        }

        private static IProperty? find(string str, Func<string, IObject?> getObjectById)
        {
            // "obj1,Width" resolves to obj1's "Width" property. Text without a comma gives null,
            // and with more than one comma only the first two parts are used.
            string[] pair = str.Split(',');
            return pair.Length > 1 ? getObjectById(pair[0])?.getProperty(pair[1]) : null;
        }

        protected override void restoreLinks(Func<string, IObject?> getObjectById)
        {
            if (_pending == null) return;
            IProperty? property = find(_pending, getObjectById);
            _pending = null;
            if (property != null) setValue(property);
        }
    }

    public class CComboBoxLinkToPropertyProperty : CLinkToPropertyProperty
    {
        public CComboBoxLinkToPropertyProperty() { }
        public CComboBoxLinkToPropertyProperty(string name, IObject linkedObject, string fieldName) : base(name, linkedObject, fieldName) { }

        public Func<List<KeyValuePair<string, object>>> GetItemsFunction { get; set; }
    }

    /// <summary>
    /// Файл-ресурс проекта: поле хранит путь к файлу; в пакете проекта файл лежит в части "/ключ".
    /// </summary>
    public class CResourceProperty : CProperty<string>
    {
        private string _key = string.Empty;

        public CResourceProperty() { }
        public CResourceProperty(string name, IObject linkedObject, string fieldName) : base(name, linkedObject, fieldName) { }

        public string ClonePrototypeResourceKey { get; set; } = string.Empty;

        /// <summary>
        /// The key is created lazily as a 32-character hex GUID the first time a non-empty path has
        /// no key, and it is kept after that. With no key and an empty path, the result is an empty
        /// string.
        /// </summary>
        public string getResourceKey() => _key.Length > 0 || string.IsNullOrEmpty(getValue()) ? _key : _key = Guid.NewGuid().ToString("N");
        public string getResourcePath() => getValue() ?? string.Empty;
        public void updateResourcePath(string path) => setValue(path);

        /// <summary>
        /// The format is "key|path", and parse reads the same layout.
        /// </summary>
        public override string ToString() => getResourceKey() + "|" + getResourcePath();

        public override bool parse(string str)
        {
            // "k1|img.png" gives key "k1" and path "img.png". Text without '|' becomes the key
            // with an empty path, and the split limit keeps any further '|' inside the path.
            string[] pair = (str ?? string.Empty).Split('|', 2);
            _key = pair[0];
            return setValue(pair.Length > 1 ? pair[1] : string.Empty);
        }
    }

    /// <summary>
    /// Список файлов-ресурсов: поле Dictionary&lt;string, string&gt; (ключ части пакета, путь к файлу).
    /// </summary>
    public class CResourceListProperty : CProperty<Dictionary<string, string>>
    {
        public CResourceListProperty() { }
        public CResourceListProperty(string name, IObject linkedObject, string fieldName) : base(name, linkedObject, fieldName) { }

        public string[] getResourceKeys() => getValue()?.Keys.ToArray() ?? Array.Empty<string>();
        public string[] getResourcePaths() => getValue()?.Values.ToArray() ?? Array.Empty<string>();

        public void updateResourcePath(string key, string path)
        {
            // Builds a new dictionary with the key added or replaced, so setValue receives a new
            // instance instead of a changed one.
            var value = new Dictionary<string, string>(getValue() ?? new Dictionary<string, string>()) { [key] = path };
            setValue(value);
        }

        protected override string valueToString(Dictionary<string, string> value) =>
            value == null ? string.Empty : string.Join(";", value.Select(x => x.Key + "|" + x.Value));

        protected override bool tryParse(string str, out Dictionary<string, string> value)
        {
            // An entry without '|' gets an empty path, and a repeated key makes ToDictionary
            // throw.
            value = str.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(x => x.Split('|', 2))
                .ToDictionary(x => x[0], x => x.Length > 1 ? x[1] : string.Empty);
            return true;
        }
    }
}
