/*
 * Wraps one value of a model object so editors, reports and the XML serializer can read, validate
 * and write it as text or as an object. Reads go through a getter delegate or a reflected field of
 * the linked object, and they refresh the cached value on each call. Writes pass validation and
 * are compared with the current value. Only a real change is written back, followed by OnChange
 * and a property-changed bus message. The load and assign paths set a loading flag that skips
 * validation, the equality check, OnChange and notification. A shared static conversion routine
 * turns strings, ints and enums into the target type using invariant culture, and CLimitedProperty
 * adds a numeric range check on top of the validator.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows;

using MementoPattern.Commands;
using telrara.Buses;
using telrara.Info;
using telrara.Model;

namespace telrara.Objects
{
    /// <summary>
    /// Базовое свойство: значение хранится в поле связанного объекта (поле ищется по имени вдоль цепочки базовых классов)
    /// и перечитывается при каждом обращении. Без связанного объекта значение хранится в самом свойстве.
    /// </summary>
    public class CProperty<T> : IProperty, ISerializedProperty
    {
        public delegate T GetValueHandler();
        public delegate bool SetValueHandler(T value);
        public delegate bool ValidateValueHandler(T value);
        public delegate bool PropertyStateHandler();

        /// <summary>
        /// Cached value; it is the only storage when there is neither a getter nor a resolvable
        /// field, otherwise it is overwritten on every read.
        /// </summary>
        protected T _value = default!;
        protected T _lastValue = default!;
        protected IObject _linkedObject;
        protected string _fieldName;
        protected string _parseError = string.Empty;
        private FieldInfo? _field;
        /// <summary>
        /// Set once the lookup has actually run, so a field that does not exist is searched for
        /// only once and the null result is kept.
        /// </summary>
        private bool _fieldResolved;
        private GetValueHandler? _getter;
        private SetValueHandler? _setter;
        private ValidateValueHandler? _validator;
        /// <summary>
        /// True only inside load and assign; setValue then writes straight to the field, skipping
        /// checks, the equality test, OnChange and notification.
        /// </summary>
        private bool _loading;

        public CProperty() { }

        public CProperty(string name, IObject linkedObject, string fieldName)
        {
            Name = name;
            DisplayName = name;
            _linkedObject = linkedObject;
            _fieldName = fieldName;
        }

        public CProperty(string name, IObject linkedObject, GetValueHandler getter, SetValueHandler setter, string fieldName,
            ValidateValueHandler validator, PropertyStateHandler state) : this(name, linkedObject, fieldName)
        {
            _getter = getter;
            _setter = setter;
            _validator = validator;
        }

        public string Name { get; protected set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public string ToolTip { get; set; } = string.Empty;
        public string ToolTipEx { get; set; } = string.Empty;
        public string Category { get; set; } = string.Empty;
        public int Order { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsReadOnly { get; set; }
        public bool isAffectsTheResult { get; set; }
        public bool isInReport { get; set; }
        public string MeasureUnit { get; set; } = string.Empty;
        public string Format { get; set; } = string.Empty;
        public double WidthEditField { get; set; } = double.NaN;
        public double MinWidthEditField { get; set; }
        public string? EditorType { get; set; }
        public object Tag { get; set; }
        public IObject LinkedObject => _linkedObject;
        public Type ValueType => typeof(T);
        public virtual bool IsUndefinedState => false;
        public virtual bool AcceptsReturn => false;
        public TextWrapping TextWrapping => AcceptsReturn ? TextWrapping.Wrap : TextWrapping.NoWrap;
        public Action<object> OnChange { get; set; }
        public Action<object> OnChangedByUser { get; set; }

        private FieldInfo? Field
        {
            get
            {
                // The lookup is deferred to first use and only attempted when there is both a
                // linked object and a field name; without them Field stays null and the property
                // keeps its value in _value.
                if (!_fieldResolved && _linkedObject != null && !string.IsNullOrEmpty(_fieldName))
                {
                    _fieldResolved = true;
                    _field = findField(_linkedObject.GetType(), _fieldName);
                }
                return _field;
            }
        }

        private static FieldInfo? findField(Type type, string name)
        {
            // DeclaredOnly combined with the manual walk up BaseType finds private fields declared
            // in base classes, which a single GetField on the derived type does not return.
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            // An exact match anywhere in the hierarchy wins before the case-insensitive pass is
            // tried.
            for (Type? t = type; t != null; t = t.BaseType)
                if (t.GetField(name, flags) is FieldInfo f) return f;
            // Конструкторы с ref-полем передают "_" + имя свойства: регистр может не совпадать (Order / _order).
            for (Type? t = type; t != null; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(flags))
                    if (string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)) return f;
            // Null here makes the property fall back to its own _value.
            return null;
        }

        /// <summary>
        /// Перечитать значение из поля связанного объекта.
        /// </summary>
        protected void synchronizeField()
        {
            // The getter has priority over the field; the field value goes through convert, so for
            // example an int field can back a CProperty<double>.
            if (_getter != null) _value = _getter();
            else if (Field != null) _value = (T)convert(Field.GetValue(_linkedObject), typeof(T))!;
        }

        public virtual T getValue()
        {
            synchronizeField();
            return _value;
        }

        public object? getValueAsObject() => getValue();

        /// <summary>
        /// With no validator every value is accepted; overrides call this first and add their own
        /// checks.
        /// </summary>
        public virtual bool checkValue(T value) => _validator?.Invoke(value) ?? true;

        /// <summary>
        /// Записывает значение в поле (до вызова OnChange), затем вызывает OnChange(this) и рассылает уведомление.
        /// </summary>
        public virtual bool setValue(T value)
        {
            _parseError = string.Empty;
            // During loading no validation or equality check is done and OnChange never runs, so
            // handlers do not fire while a project is read.
            if (_loading) return writeField(value);
            if (!checkValue(value))
            {
                // A check may already have put a more specific message into _parseError, as the
                // range check does; only when it is still empty is the generic text used.
                if (string.IsNullOrEmpty(_parseError)) _parseError = "Недопустимое значение: " + valueToString(value);
                return false;
            }
            // Refreshes from the field first so the equality test compares with the real current
            // value, not a stale cache that other code wrote past.
            synchronizeField();
            // То же значение: без OnChange (обработчики OnChange сами перезаписывают свойства, COutdoorInstallationLiquid.t)
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(_value, value)) return true;
            _lastValue = _value;
            // When the write fails, _value is left untouched and neither OnChange nor the
            // notification fires.
            if (!writeField(value)) return false;
            // OnChange runs after the field already holds the new value, so handlers that read
            // this or other properties see it.
            OnChange?.Invoke(this);
            notifyChanged();
            return true;
        }

        private bool writeField(T value)
        {
            try
            {
                // A setter returning false rejects the value without an error text; only the
                // conversion failures caught below set _parseError.
                if (_setter != null) { if (!_setter(value)) return false; }
                else if (Field != null) Field.SetValue(_linkedObject, convert(value, Field.FieldType));
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidCastException || e is FormatException || e is OverflowException)
            {
                _parseError = "Недопустимое значение: " + valueToString(value);
                return false;
            }
            // The cache is updated only after a successful write.
            _value = value;
            return true;
        }

        /// <summary>
        /// Идёт загрузка или копирование значения (без проверок и OnChange).
        /// </summary>
        protected bool IsLoading => _loading;

        bool ISerializedProperty.load(string text)
        {
            _loading = true;
            // finally clears the flag even if parsing throws, so later user edits are validated
            // again.
            try { return parse(text); } finally { _loading = false; }
        }

        void ISerializedProperty.assign(object? value)
        {
            _loading = true;
            // Goes through setValue(object), so strings are parsed and other types converted while
            // the loading flag is set.
            try { setValue(value); } finally { _loading = false; }
        }

        void ISerializedProperty.restorePointers(Func<string, IObject?> getObjectById) => restoreLinks(getObjectById);

        protected virtual void restoreLinks(Func<string, IObject?> getObjectById) { }

        public virtual bool setValue(object? value)
        {
            // An exact type goes straight to the typed setter, while a string is parsed instead of
            // converted. For a double property, "abc" therefore ends as a parse error, not an
            // exception.
            if (value is T t) return setValue(t);
            if (value is string s) return parse(s);
            try
            {
                // Null for a non-nullable value type is rejected through the same catch, so null
                // for CProperty<int> returns false with an error text; for a reference or Nullable
                // type null becomes default.
                if (value == null && default(T) != null) throw new InvalidCastException();
                return setValue((T)convert(value, typeof(T))!);
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException || e is ArgumentException)
            {
                _parseError = "Некорректное значение: " + value;
                return false;
            }
        }

        public virtual bool parse(string str)
        {
            _parseError = string.Empty;
            // Null text is treated as empty, which for a double parses to NaN.
            if (tryParse(str ?? string.Empty, out T value)) return setValue(value);
            _parseError = $"Некорректное значение: {str}";
            return false;
        }

        public bool parseWithCheckSetMemento(string str)
        {
            // Undo is recorded only when the owner belongs to a transactional model; otherwise
            // this behaves like parse.
            CTransactionModel? model = _linkedObject?.Model as CTransactionModel;
            // The command is built before parsing so that it captures the old value.
            CObjectPropertyCommand? previous = model != null ? new CObjectPropertyCommand(this) : null;
            string before = ToString();
            if (!parse(str)) return false;
            // A step is recorded only if the displayed text changed; with Format "F1", going from
            // 1.23 to 1.24 shows "1.2" both times and records nothing.
            if (previous != null && before != ToString()) model!.record(previous, $"{_linkedObject.Name}: {DisplayName}");
            return true;
        }

        public string GetParseError() => _parseError;

        public void onValueChangedByUser() => OnChangedByUser?.Invoke(this);

        /// <summary>
        /// Текст значения для вывода (отчёт, таблицы, сравнения): число — по формату Format в текущей культуре.
        /// </summary>
        public override string ToString() =>
            getValue() is double d && !double.IsNaN(d) && !string.IsNullOrEmpty(Format) ? d.ToString(Format) : valueToString(getValue());

        /// <summary>
        /// Текст значения для сохранения в проекте: без потери точности.
        /// </summary>
        public string ToStorageString() => getValue() is double ? valueToString(getValue()) : ToString();

        public virtual string ToFormattedString()
        {
            T v = getValue();
            // NaN gives an empty string instead of "NaN"; bool gives a yes or no word.
            if (v is double d) return double.IsNaN(d) ? string.Empty : d.ToString(Format);
            if (v is int i) return i.ToString(Format);
            if (v is bool b) return b ? "Да" : "Нет";
            return valueToString(v);
        }

        /// <summary>
        /// Invariant culture and the round-trip "R" format for doubles produce text that convert
        /// reads back on any machine, for example 0.1 gives "0.1" and 1e-20 gives "1E-20".
        /// </summary>
        protected virtual string valueToString(T value) => value switch
        {
            null => string.Empty,
            double d => d.ToString("R", CultureInfo.InvariantCulture),
            IConvertible c => c.ToString(CultureInfo.InvariantCulture),
            _ => value.ToString() ?? string.Empty,
        };

        /// <summary>
        /// Only conversion errors become false; other exception types still propagate.
        /// </summary>
        protected virtual bool tryParse(string str, out T value)
        {
            value = default!;
            try
            {
                value = (T)convert(str, typeof(T))!;
                return true;
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException || e is ArgumentException)
            {
                return false;
            }
        }

        protected void notifyChanged()
        {
            IObject o = _linkedObject;
            // Without a model, or with notifications switched off during loading, neither the
            // modified flag nor the bus message is sent.
            if (o?.Model == null || !o.IsChangeNotificationEnabled) return;
            (o.Model as CModel)?.setChanged();
            MessageBus.sendMessage((int)MessageCode.OBJECT_PROPERTY_CHANGED, this);
        }

        /// <summary>
        /// Преобразование значения: int -> double, строка -> число/логическое, int <-> enum.
        /// </summary>
        internal static object? convert(object? value, Type type)
        {
            // Null and values already of the target type are returned as they are; Nullable
            // targets are converted to their underlying type.
            if (value == null || type.IsInstanceOfType(value)) return value;
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (value is string s)
            {
                s = s.Trim();
                if (target == typeof(double) || target == typeof(float))
                {
                    // Empty text for a double means NaN, and a comma is accepted as the decimal
                    // separator, so " 3,5 " gives 3.5.
                    if (s.Length == 0) return double.NaN;
                    return Convert.ChangeType(double.Parse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture), target);
                }
                // "1" and "0" are accepted besides "true" and "false"; any other text throws
                // FormatException from bool.Parse.
                if (target == typeof(bool)) return s == "1" || (s != "0" && bool.Parse(s));
                // Enum text is matched by member name or number, with case respected.
                if (target.IsEnum) return Enum.Parse(target, s);
                return Convert.ChangeType(s, target, CultureInfo.InvariantCulture);
            }
            // Non-string values map to enums by integer value, so 2 becomes the member whose value
            // is 2.
            if (target.IsEnum) return Enum.ToObject(target, Convert.ToInt64(value));
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Свойство с ограничением значения диапазоном [MinValue; MaxValue].
    /// </summary>
    public class CLimitedProperty<T> : CProperty<T>
    {
        public double m_MinValue = double.NegativeInfinity;
        public double m_MaxValue = double.PositiveInfinity;

        public CLimitedProperty() { }
        public CLimitedProperty(string name, IObject linkedObject, string fieldName) : base(name, linkedObject, fieldName) { }
        public CLimitedProperty(string name, IObject linkedObject, GetValueHandler getter, SetValueHandler setter, string fieldName,
            ValidateValueHandler validator, PropertyStateHandler state) : base(name, linkedObject, getter, setter, fieldName, validator, state) { }

        public double MinValue { get => m_MinValue; set => m_MinValue = value; }
        public double MaxValue { get => m_MaxValue; set => m_MaxValue = value; }

        /// <summary>
        /// The base validator runs first. Only types convertible to double are range-checked, so
        /// strings and non-IConvertible values pass. A bool counts as 0 or 1, and NaN compares
        /// false with both bounds, so it passes.
        /// </summary>
        public override bool checkValue(T value)
        {
            if (!base.checkValue(value)) return false;
            if (value is string || value is not IConvertible c) return true;
            double d = c.ToDouble(CultureInfo.InvariantCulture);
            if (d < MinValue || d > MaxValue)
            {
                // With range [0; 100], a value of 150 fails here with this message.
                _parseError = $"Значение должно быть в диапазоне от {MinValue} до {MaxValue}";
                return false;
            }
            return true;
        }
    }
}
