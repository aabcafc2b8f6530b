/*
 * Keeps process-wide named settings in one shared concurrent dictionary and moves them to and from
 * an XML file of Setting elements under a Settings root. loadConfig rebuilds the dictionary from
 * the file and turns each element's text into a typed value chosen by its type attribute.
 * saveConfig writes every entry back with its runtime type name, so the next load can rebuild it.
 * Code reads and writes entries through the get/set methods and the UIScale and FontSize
 * properties. ParameterStorage saves an entry when it is created and puts it back when it is
 * disposed, which gives a scoped override.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

using telrara.Common;
using telrara.Data;


namespace telrara.Buses
{
    /// <summary>
    /// Статический объект - шина данных конфигурации программы.
    /// </summary>
    public class ConfigBus
    {
        /// <summary>
        /// Загрузить файл конфигурации.
        /// </summary>
        /// <param name="fileName">Имя файл с конфигурацией.</param>
        public static void loadConfig(string fileName)
        {
            // A blank name or a missing file returns before the clear, so the current settings
            // stay in place.
            if (string.IsNullOrWhiteSpace(fileName)) return;
            if (File.Exists(fileName) == false)      return;

            // Past this point the old settings are gone; if parsing stops midway, only the entries
            // read so far remain.
            _parameters.Clear();

            try
            {
                XDocument xmlDoc = XDocument.Load(fileName);

                // A document without a Settings root makes this throw, and the outer catch ends
                // the load with an empty set.
                foreach (var el in xmlDoc.Element("Settings")!.Elements("Setting"))
                {
                    string? paramValue = el.Value;

                    XAttribute? elNameAttr = el.Attribute("name");
                    if (elNameAttr == null) continue;
                    string paramName = elNameAttr.Value;

                    XAttribute? elTypeAttr = el.Attribute("type");
                    // An element with no type attribute keeps its raw text as a string value.
                    if (elTypeAttr == null)
                    {
                        _parameters[paramName] = paramValue;
                        continue;
                    }

                    string paramTypeName = elTypeAttr.Value;

                    if (paramTypeName == typeof(string).FullName)
                    {
                        _parameters[paramName] = paramValue;
                        continue;
                    }

                    // Example: type System.Double with text 1.25 stores the double 1.25; text that
                    // CCommonFunctions.TryStrToDouble rejects stores 0.0 instead.
                    if (paramTypeName == typeof(double).FullName)
                    {
                        if (CCommonFunctions.TryStrToDouble(paramValue, out double doubleValue))
                        {
                            _parameters[paramName] = doubleValue;
                        }
                        else
                        {
                            _parameters[paramName] = 0.0;
                        }

                        continue;
                    }

                    // Type.GetType resolves a bare full name only for types in the core library or
                    // the calling assembly; an unresolved name falls back to the raw text.
                    Type? pt = Type.GetType(paramTypeName);
                    if (pt == null)
                    {
                        _parameters[paramName] = paramValue;
                        continue;
                    }

                    object? value = null;

                    try
                    {
                        // Looks for a public Parse(string); if there is none, value stays null and
                        // null is stored.
                        MethodInfo? parseMethod = pt.GetMethod("Parse", [typeof(string)]);
                        if (parseMethod != null)
                        {
                            // For ObjectColors a new CObjectColorList is passed as the call
                            // target, so an instance Parse can run; other types are called with a
                            // null target, which works only for a static Parse.
                            if (paramName == "ObjectColors")
                                value = parseMethod.Invoke(new CObjectColorList(), [paramValue]);
                            else
                                value = parseMethod.Invoke(null, [paramValue]);
                        }
                    }
                    catch (Exception ex)
                    {
                        // When Parse throws, a value type gets its default (an int becomes 0),
                        // while a reference type stays null.
                        if (pt is { IsValueType: true })
                        {
                            value = Activator.CreateInstance(pt);
                        }
                    }

                    _parameters[paramName] = value;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Сохранить файл конфигурации.
        /// </summary>
        /// <param name="fileName">Имя файл с конфигурацией.</param>
        public static void saveConfig(string fileName)
        {
            XDocument xmlDoc = new XDocument();
            XElement root = new XElement("Settings");
            xmlDoc.Add(root);

            foreach (KeyValuePair<string, object?> kV in _parameters)
            {
                string paramValue    = string.Empty;
                string paramTypeName = string.Empty;
                // A null entry is written with empty text and an empty type attribute.
                if (kV.Value != null)
                {
                    paramValue    = kV.Value.ToString();
                    // loadConfig later matches this runtime full name against string, double or a
                    // type that has a Parse method.
                    paramTypeName = kV.Value.GetType().FullName;
                }

                XElement el = new XElement("Setting", paramValue);
                XAttribute attrName = new XAttribute("name", kV.Key);
                el.Add(attrName);
                XAttribute attrType = new XAttribute("type", paramTypeName);
                el.Add(attrType);

                root.Add(el);
            }

            xmlDoc.Save(fileName);
        }

        /// <summary>
        /// Установить значение указанного параметра.
        /// </summary>
        /// <param name="parameterName">Название параметра.</param>
        /// <param name="value">Значение параметра.</param>
        public static void setParameter(string parameterName, object? value)
        {
            if (string.IsNullOrWhiteSpace(parameterName)) return;

            _parameters[parameterName] = value;
        }

        /// <summary>
        /// Получить значение указанного параметра. Если параметр не существует, то возвращается значение по умолчанию.
        /// </summary>
        /// <param name="parameterName">Название параметра.</param>
        /// <param name="defaultValue">Значение по умолчанию.</param>
        public static T? getParameter<T>(string parameterName, T? defaultValue)
        {
            // The cast throws InvalidCastException if the stored value has another type; for
            // example, UIScale loaded from an element with no type attribute is a string.
            if (_parameters.TryGetValue(parameterName, out object? value) == false) return defaultValue;
            return (T?)value;
        }

        /// <summary>
        /// Получить значение указанного параметра.
        /// </summary>
        /// <param name="parameterName">Название параметра.</param>
        public static T? getParameter<T>(string parameterName)
        {
            // The indexer throws KeyNotFoundException when the name is absent.
            return (T?)_parameters[parameterName];
        }

        /// <summary>
        /// Определить факт существования параметра.
        /// </summary>
        /// <param name="parameterName">Название параметра.</param>
        public static bool isParameterExists(string parameterName)
        {
            return _parameters.ContainsKey(parameterName);
        }

        /// <summary>
        /// Текущий масштаб интерфейса (1.0 - без масштабирования).
        /// </summary>
        public static double UIScale
        {
            // Falls back to 1.0 when the setting is missing; with 1.25 stored, FontSize yields
            // 12.0 * 1.25 = 15.0.
            get => getParameter("UIScale", 1.0);
            set => setParameter("UIScale", value);
        }

        /// <summary>
        /// Базовый размер шрифта (до применения масштаба).
        /// </summary>
        public static double BaseFontSize => 12.0;

        /// <summary>
        /// Текущий размер шрифта в зависимости от масштаба.
        /// </summary>
        public static double FontSize => BaseFontSize * UIScale;

        /// <summary>
        /// Активно используемые переменные трансферта параметров.
        /// </summary>
        protected static ConcurrentDictionary<string, object?> _parameters = new();

        /// <summary>
        /// Хранилище параметров переменной - используется для resource-safe создания переменных разных типов,
        /// чтобы использовать в <c>using</c> при сокрытии использования переменной.<br/>
        /// Использование: <c>using (new ParameterStorage("someVariableName")) { ... }</c> - внутри блока параметр можно переопределить,
        /// после выхода из блока прежнее значение восстанавливается.
        /// </summary>
        public
#pragma warning disable MA0048 // File name must match type name
        class
#pragma warning restore MA0048 // File name must match type name
        ParameterStorage : IDisposable
        {
            /// <summary>
            /// Captures whether the name exists and its value at construction time; nested scopes
            /// on one name must be disposed in reverse order for the outermost value to come back.
            /// </summary>
            public ParameterStorage(string parameterName)
            {
                storedParameterName = parameterName;
                isStoredParameterExists = isParameterExists(parameterName);
                if (isStoredParameterExists) storedValue = _parameters[parameterName];
            }

            public void Dispose()
            {
                // Restores the captured value, or removes the name if it did not exist before, so
                // a name first created inside the scope leaves nothing behind.
                if (isStoredParameterExists) setParameter(storedParameterName, storedValue);
                else                         _parameters.TryRemove(storedParameterName, out _);
            }

            private readonly string  storedParameterName;
            private readonly object? storedValue;
            private readonly bool    isStoredParameterExists;
        }
    }
}
