/*
 * Finds module assemblies by checking the entry assembly and every DLL in the program's base
 * directory. It keeps those that directly reference this assembly by simple name, plus this
 * assembly itself. The list is cached in a static field after the first call, so DLLs added later
 * are not seen. findTypes searches those assemblies for instantiable implementations of a type,
 * and createInstances builds one object of each, logging any that fail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using telrara.Common;

namespace telrara.Modules
{
    /// <summary>
    /// Поиск модулей программы: сборки из каталога программы, построенные на telraraBaseClasses,
    /// и конкретные типы в них (исполнители, инструменты, представления). Каждый тип находится один раз.
    /// </summary>
    public static class CModuleLoader
    {
        private static List<Assembly>? _assemblies;

        public static List<Assembly> getModuleAssemblies()
        {
            if (_assemblies != null) return _assemblies;

            string baseName = typeof(CModuleLoader).Assembly.GetName().Name!;
            var result = new List<Assembly> { typeof(CModuleLoader).Assembly };
            var names = new List<AssemblyName>();
            Assembly? entry = Assembly.GetEntryAssembly();
            if (entry != null) names.Add(entry.GetName());
            foreach (string file in Directory.GetFiles(AppPaths.BaseDirectory, "*.dll"))
            {
                // Files that are not managed assemblies throw here and are skipped.
                try { names.Add(AssemblyName.GetAssemblyName(file)); }
                catch (Exception) { } // не управляемая сборка
            }
            foreach (AssemblyName name in names)
            {
                // Identities that are already in the result are skipped, which includes this
                // assembly and the entry assembly if it was loaded from the directory too.
                if (result.Any(a => AssemblyName.ReferenceMatchesDefinition(a.GetName(), name))) continue;
                try
                {
                    Assembly asm = Assembly.Load(name);
                    // Only direct references count, so an assembly that reaches this one only
                    // through another module is not picked up.
                    if (asm.GetReferencedAssemblies().Any(r => r.Name == baseName)) result.Add(asm);
                }
                catch (Exception) { }
            }
            return _assemblies = result;
        }

        /// <summary>
        /// Конкретные (не абстрактные) открытые и внутренние классы модулей, реализующие <paramref name="baseType"/>.
        /// </summary>
        public static List<Type> findTypes(Type baseType)
        {
            var result = new List<Type>();
            foreach (Assembly asm in getModuleAssemblies())
            {
                Type?[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type? t in types)
                {
                    try
                    {
                        // GetConstructor with Type.EmptyTypes finds only a public parameterless
                        // constructor, so classes without one are left out.
                        if (t != null && t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters
                            && baseType.IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
                            result.Add(t);
                    }
                    catch (Exception) { } // тип зависит от недоступной сборки
                }
            }
            return result;
        }

        /// <summary>
        /// Создать по одному экземпляру каждого найденного типа.
        /// </summary>
        public static List<T> createInstances<T>() where T : class
        {
            var result = new List<T>();
            foreach (Type t in findTypes(typeof(T)))
            {
                // A failure in one constructor is logged, and the remaining types are still
                // created.
                try { result.Add((T)Activator.CreateInstance(t, true)!); }
                catch (Exception e) { Buses.LogBus.Error(e, $"Не удалось создать модуль {t.FullName}"); }
            }
            return result;
        }
    }
}
