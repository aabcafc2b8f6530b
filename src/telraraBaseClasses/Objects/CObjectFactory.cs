/*
 * Locates and creates model types by their short class names. A shared assembly list, which loads
 * the known assemblies and leaves out framework ones, feeds two static caches. The first cache
 * maps old enum texts marked with FormerlySerializedAs to their current Description text. The
 * second maps short type names to concrete IObject types that have a parameterless constructor.
 * createObject looks up the type, creates an instance, calls initialize(), and then adds the
 * object to a model.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

using telrara.Buses;
using telrara.Model;
using telrara.Objects;

namespace telrara
{
    /// <summary>
    /// Прежний текст члена перечисления (Description), под которым он мог быть сохранён в старых проектах.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) => OldName = oldName;

        public string OldName { get; }

        /// <summary>
        /// Ensures each assembly is scanned only once; assemblies loaded later are scanned on a
        /// later call.
        /// </summary>
        private static readonly ConcurrentDictionary<Assembly, bool> _scanned = new();
        private static readonly ConcurrentDictionary<string, string> _actual = new();

        /// <summary>
        /// Текущий текст (Description) члена перечисления, который раньше сохранялся под старым текстом, или null.
        /// </summary>
        public static string? getActualName(string oldName)
        {
            foreach (Assembly a in CObjectFactory.projectAssemblies())
                if (_scanned.TryAdd(a, true))
                    foreach (Type t in CObjectFactory.getTypes(a).Where(t => t.IsEnum))
                        foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Static))
                            foreach (FormerlySerializedAsAttribute old in f.GetCustomAttributes<FormerlySerializedAsAttribute>())
                                _actual.TryAdd(old.OldName, f.GetCustomAttribute<DescriptionAttribute>()?.Description ?? f.Name);
            return _actual.TryGetValue(oldName, out string? name) ? name : null;
        }
    }
}

namespace telrara.Objects
{
    /// <summary>
    /// Создаёт объекты по короткому имени класса (включая internal-классы) из сборок программы.
    /// Созданный объект инициализирован и добавлен в модель, взятую из ParameterBus "Model" при initialize().
    /// </summary>
    public class CObjectFactory
    {
        private static readonly string[] _knownAssemblies = { "telraraBaseClasses", "categoriesBaseClasses", "categoriesObjects" };
        private static readonly ConcurrentDictionary<string, Type> _types = new();
        /// <summary>
        /// Set only by initialize(); while it is null, Model reads ParameterBus again on every
        /// access.
        /// </summary>
        private IModel? _model;

        /// <summary>
        /// Модель, взятая при initialize(); если её тогда не было - текущая модель программы.
        /// </summary>
        public IModel? Model => _model ?? ParameterBus.getParameter<IModel>("Model", null);

        public void initialize()
        {
            _model = ParameterBus.getParameter<IModel>("Model", null);
        }

        public IObject createObject(string className) => createObject(className, true);

        internal IObject createObject(string className, bool addToModel)
        {
            Type? type = findType(className);
            // An unknown or empty class name returns null, even though the return type is not
            // nullable.
            if (type == null) return null!;
            IObject obj = (IObject)Activator.CreateInstance(type, true)!;
            // initialize() runs before addObject, so the model receives an object whose properties
            // already exist.
            obj.initialize();
            if (addToModel) Model?.addObject(obj, true);
            return obj;
        }

        internal static Type? findType(string className)
        {
            if (string.IsNullOrEmpty(className)) return null;
            // A cache miss rescans every project assembly, so types from assemblies loaded since
            // the last scan can still be found.
            if (_types.TryGetValue(className, out Type? type)) return type;
            foreach (Assembly a in projectAssemblies())
                foreach (Type t in getTypes(a))
                    if (!t.IsAbstract && !t.IsInterface && !t.ContainsGenericParameters && typeof(IObject).IsAssignableFrom(t)
                        && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null)
                        _types.TryAdd(t.Name, t);
            return _types.TryGetValue(className, out type) ? type : null;
        }

        internal static IEnumerable<Assembly> projectAssemblies()
        {
            // Loads the known assemblies by name so that their types are available; a load failure
            // is ignored.
            foreach (string name in _knownAssemblies)
                try { Assembly.Load(name); } catch (Exception) { }
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && !isSystem(a.GetName().Name ?? string.Empty));
        }

        /// <summary>
        /// Checks name prefixes with ordinal, case-sensitive comparison.
        /// </summary>
        private static bool isSystem(string name) =>
            name.StartsWith("System", StringComparison.Ordinal) || name.StartsWith("Microsoft", StringComparison.Ordinal)
            || name.StartsWith("Presentation", StringComparison.Ordinal) || name.StartsWith("Windows", StringComparison.Ordinal)
            || name.StartsWith("xunit", StringComparison.Ordinal) || name == "mscorlib" || name == "netstandard" || name == "NLog";

        internal static IEnumerable<Type> getTypes(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null)!; }
        }
    }
}
