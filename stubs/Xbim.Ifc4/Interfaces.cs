// Stand-in for Xbim.Ifc4 (IFC toolkit, small working replacement): the IFC4 interfaces, enumerations and label type the space import reads (IFC2X3 files map onto them too).
using System.Collections.Generic;

namespace Xbim.Ifc4.Interfaces
{
    public enum IfcUnitEnum
    {
        ABSORBEDDOSEUNIT, AMOUNTOFSUBSTANCEUNIT, AREAUNIT, DOSEEQUIVALENTUNIT, ELECTRICCAPACITANCEUNIT, ELECTRICCHARGEUNIT,
        ELECTRICCONDUCTANCEUNIT, ELECTRICCURRENTUNIT, ELECTRICRESISTANCEUNIT, ELECTRICVOLTAGEUNIT, ENERGYUNIT, FORCEUNIT,
        FREQUENCYUNIT, ILLUMINANCEUNIT, INDUCTANCEUNIT, LENGTHUNIT, LUMINOUSFLUXUNIT, LUMINOUSINTENSITYUNIT,
        MAGNETICFLUXDENSITYUNIT, MAGNETICFLUXUNIT, MASSUNIT, PLANEANGLEUNIT, POWERUNIT, PRESSUREUNIT, RADIOACTIVITYUNIT,
        SOLIDANGLEUNIT, THERMODYNAMICTEMPERATUREUNIT, TIMEUNIT, VOLUMEUNIT, USERDEFINED
    }

    public enum IfcSIPrefix { EXA, PETA, TERA, GIGA, MEGA, KILO, HECTO, DECA, DECI, CENTI, MILLI, MICRO, NANO, PICO, FEMTO, ATTO }

    /// <summary>Текстовая метка IFC (IfcLabel).</summary>
    public readonly struct IfcLabel
    {
        private readonly string _value;
        public IfcLabel(string value) { _value = value; }
        /// <summary>
        /// IfcLabel in this stub converts implicitly only to string; the IfcLabel in Xbim also
        /// converts implicitly from string.
        /// </summary>
        public static implicit operator string(IfcLabel label) => label._value;
        public override string ToString() => _value ?? "";
    }

    public interface IIfcValue { object Value { get; } }

    public interface IIfcProject { IIfcUnitAssignment UnitsInContext { get; } }
    public interface IIfcUnitAssignment { IEnumerable<IIfcUnit> Units { get; } }
    public interface IIfcUnit { }
    public interface IIfcSIUnit : IIfcUnit
    {
        IfcUnitEnum UnitType { get; }
        IfcSIPrefix? Prefix { get; }
    }

    public interface IIfcSpace
    {
        string GlobalId { get; }
        IfcLabel? Name { get; }
        IfcLabel? LongName { get; }
        IEnumerable<IIfcRelDefinesByProperties> IsDefinedBy { get; }
        IEnumerable<IIfcRelDefinesByType> IsTypedBy { get; }
    }

    public interface IIfcRelDefinesByProperties { IIfcPropertySetDefinition RelatingPropertyDefinition { get; } }
    public interface IIfcRelDefinesByType { IIfcTypeObject RelatingType { get; } }
    public interface IIfcTypeObject { IEnumerable<IIfcPropertySetDefinition> HasPropertySets { get; } }

    public interface IIfcPropertySetDefinition { }
    public interface IIfcElementQuantity : IIfcPropertySetDefinition { IEnumerable<IIfcPhysicalQuantity> Quantities { get; } }
    public interface IIfcPhysicalQuantity { IfcLabel Name { get; } }
    /// <summary>
    /// AreaValue and LengthValue are plain doubles in this stub, unlike Xbim, where they are the
    /// measure structs IfcAreaMeasure and IfcLengthMeasure.
    /// </summary>
    public interface IIfcQuantityArea : IIfcPhysicalQuantity { double AreaValue { get; } }
    public interface IIfcQuantityLength : IIfcPhysicalQuantity { double LengthValue { get; } }

    public interface IIfcPropertySet : IIfcPropertySetDefinition { IEnumerable<IIfcProperty> HasProperties { get; } }
    public interface IIfcProperty { IfcLabel Name { get; } }
    public interface IIfcPropertySingleValue : IIfcProperty { IIfcValue NominalValue { get; } }
}
