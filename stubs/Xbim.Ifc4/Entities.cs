// Stand-in for Xbim.Ifc4 (IFC toolkit, small working replacement): the entities of a STEP file that the interfaces expose, with the relations indexed by related object.
using System;
using System.Collections.Generic;
using System.Linq;
using Xbim.Common;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.ProductExtension;
using Xbim.IO.Step21;

namespace Xbim.Ifc4
{
    /// <summary>
    /// Модель IFC поверх файла STEP. Экземпляры известных сущностей создаются по имени (индексы атрибутов одинаковы в IFC2X3 и IFC4);
    /// объект, на который ссылается IFCRELDEFINESBYTYPE, - объект типа (IFC...TYPE).
    /// </summary>
    public sealed class IfcModel
    {
        /// <summary>
        /// Only the entity names listed here get instances: Get returns null for any other name, so
        /// Instances, Ref and Refs skip those entities. xBIM, by contrast, builds an object for
        /// every entity in the file.
        /// </summary>
        private static readonly Dictionary<string, Func<IfcEntity>> Types = new Dictionary<string, Func<IfcEntity>>
        {
            ["IFCPROJECT"] = () => new IfcProject(),
            ["IFCUNITASSIGNMENT"] = () => new IfcUnitAssignment(),
            ["IFCSIUNIT"] = () => new IfcSIUnit(),
            ["IFCSPACE"] = () => new IfcSpace(),
            ["IFCRELDEFINESBYPROPERTIES"] = () => new IfcRelDefinesByProperties(),
            ["IFCRELDEFINESBYTYPE"] = () => new IfcRelDefinesByType(),
            ["IFCELEMENTQUANTITY"] = () => new IfcElementQuantity(),
            ["IFCQUANTITYAREA"] = () => new IfcQuantityArea(),
            ["IFCQUANTITYLENGTH"] = () => new IfcQuantityLength(),
            ["IFCPROPERTYSET"] = () => new IfcPropertySet(),
            ["IFCPROPERTYSINGLEVALUE"] = () => new IfcPropertySingleValue(),
        };

        private readonly StepFile _file;
        private readonly Dictionary<int, IfcEntity> _entities = new Dictionary<int, IfcEntity>();
        private readonly HashSet<int> _typeObjects = new HashSet<int>();
        internal readonly Dictionary<int, List<IfcRelDefinesByProperties>> DefinedBy = new Dictionary<int, List<IfcRelDefinesByProperties>>();
        internal readonly Dictionary<int, List<IfcRelDefinesByType>> TypedBy = new Dictionary<int, List<IfcRelDefinesByType>>();

        public IfcModel(StepFile file)
        {
            _file = file;
            foreach (int label in file.Labels)
            {
                string name = file.EntityName(label);
                if (name == "IFCRELDEFINESBYPROPERTIES" && Get(label) is IfcRelDefinesByProperties p)
                    Index(DefinedBy, p, p.A);
                else if (name == "IFCRELDEFINESBYTYPE" && Get(label) is IfcRelDefinesByType t)
                {
                    Index(TypedBy, t, t.A);
                    if (t.Arg(5) is StepRef type) _typeObjects.Add(type.Label);
                }
            }
        }

        /// <summary>Все экземпляры известных сущностей.</summary>
        public IEnumerable<IPersistEntity> Instances => _file.Labels.Select(Get).Where(e => e != null);

        internal IfcEntity Get(int label)
        {
            if (_entities.TryGetValue(label, out var entity)) return entity;
            string name = _file.EntityName(label);
            // An entity that an IFCRELDEFINESBYTYPE points to becomes a plain IfcTypeObject,
            // whatever its STEP name. xBIM instead builds the specific type class for it.
            if (name != null && Types.TryGetValue(name, out var create)) entity = create();
            else if (_typeObjects.Contains(label)) entity = new IfcTypeObject();
            else return null;
            entity.Model = this;
            entity.EntityLabel = label;
            entity.A = _file.Arguments(label);
            return _entities[label] = entity;
        }

        // отношение - к каждому связанному объекту [4]
        private static void Index<T>(Dictionary<int, List<T>> index, T rel, List<object> args)
        {
            foreach (var related in (args.ElementAtOrDefault(4) as List<object> ?? new List<object>()).OfType<StepRef>())
            {
                if (!index.TryGetValue(related.Label, out var list)) index[related.Label] = list = new List<T>();
                list.Add(rel);
            }
        }
    }

    /// <summary>Экземпляр сущности: аргументы по индексам атрибутов.</summary>
    public abstract class IfcEntity : IPersistEntity
    {
        internal IfcModel Model;
        internal List<object> A;
        public int EntityLabel { get; internal set; }

        internal object Arg(int i) => i < A.Count ? A[i] : null;
        internal T Ref<T>(int i) where T : class => Arg(i) is StepRef r ? Model.Get(r.Label) as T : null;
        internal IEnumerable<T> Refs<T>(int i) => (Arg(i) as List<object> ?? new List<object>()).OfType<StepRef>().Select(r => Model.Get(r.Label)).OfType<T>();
        internal IfcLabel? Label(int i) => Arg(i) is string s ? new IfcLabel(s) : (IfcLabel?)null;
        internal double Number(int i) => Arg(i) is double d ? d : (Arg(i) as StepTyped)?.Value is double t ? t : double.NaN;
        internal IEnumerable<T> Related<T>(Dictionary<int, List<T>> index) => index.TryGetValue(EntityLabel, out var list) ? list : Enumerable.Empty<T>();
    }

    internal sealed class IfcProject : IfcEntity, IIfcProject
    {
        public IIfcUnitAssignment UnitsInContext => Ref<IIfcUnitAssignment>(8);
    }

    internal sealed class IfcUnitAssignment : IfcEntity, IIfcUnitAssignment
    {
        public IEnumerable<IIfcUnit> Units => Refs<IIfcUnit>(0);
    }

    internal sealed class IfcSIUnit : IfcEntity, IIfcSIUnit
    {
        public IfcUnitEnum UnitType => Arg(1) is StepEnum e && Enum.TryParse(e.Name, out IfcUnitEnum u) ? u : IfcUnitEnum.USERDEFINED;
        public IfcSIPrefix? Prefix => Arg(2) is StepEnum e && Enum.TryParse(e.Name, out IfcSIPrefix p) ? p : null;
    }

    internal sealed class IfcRelDefinesByProperties : IfcEntity, IIfcRelDefinesByProperties
    {
        public IIfcPropertySetDefinition RelatingPropertyDefinition => Ref<IIfcPropertySetDefinition>(5);
    }

    internal sealed class IfcRelDefinesByType : IfcEntity, IIfcRelDefinesByType
    {
        public IIfcTypeObject RelatingType => Ref<IIfcTypeObject>(5);
    }

    internal sealed class IfcTypeObject : IfcEntity, IIfcTypeObject
    {
        public IEnumerable<IIfcPropertySetDefinition> HasPropertySets => Refs<IIfcPropertySetDefinition>(5);
    }

    internal sealed class IfcElementQuantity : IfcEntity, IIfcElementQuantity
    {
        public IEnumerable<IIfcPhysicalQuantity> Quantities => Refs<IIfcPhysicalQuantity>(5);
    }

    internal sealed class IfcQuantityArea : IfcEntity, IIfcQuantityArea
    {
        public IfcLabel Name => Label(0) ?? default;
        public double AreaValue => Number(3);
    }

    internal sealed class IfcQuantityLength : IfcEntity, IIfcQuantityLength
    {
        public IfcLabel Name => Label(0) ?? default;
        public double LengthValue => Number(3);
    }

    internal sealed class IfcPropertySet : IfcEntity, IIfcPropertySet
    {
        public IEnumerable<IIfcProperty> HasProperties => Refs<IIfcProperty>(4);
    }

    internal sealed class IfcPropertySingleValue : IfcEntity, IIfcPropertySingleValue
    {
        public IfcLabel Name => Label(0) ?? default;
        public IIfcValue NominalValue => Arg(2) is StepTyped t ? new IfcValue(t.Value) : null;
    }

    /// <summary>Значение IfcValue: строка, число или логическое (.T./.F.).</summary>
    internal sealed class IfcValue : IIfcValue
    {
        /// <summary>
        /// NominalValue wraps the raw STEP value in this one generic class. Here .T. and .F. become
        /// booleans, and any other enumeration becomes its name. xBIM returns a typed value such as
        /// IfcLabel or IfcBoolean instead.
        /// </summary>
        public IfcValue(object value) { Value = value is StepEnum e ? (e.Name == "T" ? true : e.Name == "F" ? false : (object)e.Name) : value; }
        public object Value { get; }
    }
}

namespace Xbim.Ifc4.ProductExtension
{
    public sealed class IfcSpace : IfcEntity, IIfcSpace
    {
        public string GlobalId => Arg(0) as string;
        public IfcLabel? Name => Label(2);
        public IfcLabel? LongName => Label(7);
        public IEnumerable<IIfcRelDefinesByProperties> IsDefinedBy => Related(Model.DefinedBy);
        public IEnumerable<IIfcRelDefinesByType> IsTypedBy => Related(Model.TypedBy);
    }
}
