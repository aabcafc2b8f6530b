/*
 * Base for option groups whose public properties are persisted through the configuration bus by
 * reflection, each under its bare property name. A property marked NotSerializingConfigProperty is
 * skipped by both Load and Save.
 */
using telrara.Buses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace categories.BaseClasses.ConfigBusBuffers
{
    /// <summary>
    /// Свойство, помеченное этим атрибутом, не сохраняется в настройках
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NotSerializingConfigProperty : Attribute
    {
        public NotSerializingConfigProperty()
        {
        }
    }

    /// <summary>
    /// Группа настроек, загружаемых и сохраняемых через шину конфигурации
    /// </summary>
    public class OptionsGroup
    {
        protected void Load()
        {
            IEnumerable<PropertyInfo> properties = GetType().GetProperties()
                .Where(m => m.MemberType == MemberTypes.Property)
                .Where(m => !m.CustomAttributes.Any(attr => attr.AttributeType == typeof(NotSerializingConfigProperty)));

            foreach (PropertyInfo property in properties)
            {
                // The value present before loading serves as the default when the bus has no
                // entry. Property initializers run before a derived constructor calls Load, so
                // that value is usually the initializer's.
                object defaultValue = property.GetValue(this);
                property.SetValue(this, ConfigBus.getParameter<object>(property.Name, defaultValue));
            }
        }

        public void Save()
        {
            IEnumerable<PropertyInfo> properties = GetType().GetProperties()
                .Where(m => m.MemberType == MemberTypes.Property
                    && !m.CustomAttributes.Any(attr => attr.AttributeType == typeof(NotSerializingConfigProperty)));

            // Every included property needs a public getter and setter, since Load sets each one
            // and Save reads each one.
            foreach (PropertyInfo property in properties)
                ConfigBus.setParameter(property.Name, property.GetValue(this));
        }

        public OptionsGroup()
        {
        }
    }
}
