using System;
using System.Collections.Generic;
using System.Windows;

namespace telrara.Objects
{
    /// <summary>
    /// Свойство объекта, связанное с полем объекта (по имени поля).
    /// </summary>
    public interface IProperty
    {
        string Name { get; }
        string DisplayName { get; set; }
        string ToolTip { get; set; }
        string ToolTipEx { get; set; }
        string Category { get; set; }
        int Order { get; set; }
        bool IsVisible { get; set; }
        bool IsReadOnly { get; set; }
        bool isAffectsTheResult { get; set; }
        bool isInReport { get; set; }
        string MeasureUnit { get; set; }
        string Format { get; set; }
        double WidthEditField { get; set; }
        double MinWidthEditField { get; set; }
        string? EditorType { get; set; }
        object Tag { get; set; }
        IObject LinkedObject { get; }
        Type ValueType { get; }
        bool IsUndefinedState { get; }
        TextWrapping TextWrapping { get; }
        bool AcceptsReturn { get; }

        /// <summary>
        /// Вызывается после записи нового значения в поле; аргумент - само свойство.
        /// </summary>
        Action<object> OnChange { get; set; }

        /// <summary>
        /// Вызывается только при изменении значения пользователем (редактор, отмена/повтор).
        /// </summary>
        Action<object> OnChangedByUser { get; set; }

        bool setValue(object? value);
        object? getValueAsObject();
        bool parse(string str);

        /// <summary>
        /// Разбор значения с сохранением предыдущего значения для отмены (если модель транзакционная).
        /// </summary>
        bool parseWithCheckSetMemento(string str);
        string GetParseError();
        void onValueChangedByUser();
        string ToFormattedString();
        string ToStorageString() => ToString();
    }

    public interface IDoubleProperty : IProperty { }

    public interface IBoolProperty : IProperty { }

    public interface IComboBoxProperty : IProperty
    {
        Dictionary<string, int> Items { get; set; }
    }

    /// <summary>
    /// Загрузка и копирование значений: без проверок, без OnChange и уведомлений; ссылки восстанавливаются после загрузки.
    /// </summary>
    internal interface ISerializedProperty
    {
        bool load(string text);
        void assign(object? value);
        void restorePointers(Func<string, IObject?> getObjectById);
    }
}
