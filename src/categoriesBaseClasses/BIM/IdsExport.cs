/*
 * Writes an IDS document that checks the fire-hazard category of IfcSpace objects. Each selected
 * room gets one specification that pins the room by GlobalId and requires its exact category
 * value. One trailing specification then requires every IfcSpace to carry one of the allowed
 * categories. The format argument, read through the three lookup methods, picks the property set,
 * property name and data type, so every requirement in the file names the same property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace categories.BIM
{
    // IDS exporter aligned with the IDS 1.0 XML schema (http://standards.buildingsmart.org/IDS).
    // Every element type (specification, applicability, requirements, property) has a fixed
    // order of child elements defined by the schema.
    public static class IdsExport
    {
        /// <summary>
        /// Every IDS element name is built as ns plus a local name; an element created without it
        /// would be in no namespace and would not match the schema.
        /// </summary>
        static readonly XNamespace ns = "http://standards.buildingsmart.org/IDS";
        /// <summary>
        /// Used only for the restriction and enumeration elements in the catch-all specification;
        /// the restriction's base value xs:string resolves because the root declares the xs prefix.
        /// </summary>
        static readonly XNamespace xs = "http://www.w3.org/2001/XMLSchema";
        /// <summary>
        /// Needed only for the schemaLocation attribute on the root element.
        /// </summary>
        static readonly XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";

        /// <summary>
        /// These nine codes feed both the catch-all specification's description text and its
        /// enumeration values, so editing this array changes both together.
        /// </summary>
        static readonly string[] allowedCategories = new string[] { "А", "Б", "В1", "В2", "В3", "В4", "Г", "Д", "н/н" };

        /// <summary>
        /// Builds the whole tree in memory and writes it once at the end. Per-room specifications
        /// follow the order of selectedRooms, and the catch-all specification comes last. An empty
        /// list yields a file with only the catch-all specification.
        /// </summary>
        public static void Export(string idsFilename, List<IfcRoomDto> selectedRooms, IdsExportFormat format = IdsExportFormat.Moscow)
        {
            // A specification name joins Name, LongName and Category: Name 101, LongName Office
            // and Category В1 give "101 (Office) — В1", and a null part becomes an empty string.
            // The info date is the current UTC date in yyyy-MM-dd form.
            XDocument doc = new XDocument(
                new XDeclaration("1.0", "utf-8", "yes"),
                new XElement(ns + "ids",
                    // declare prefixes explicitly – an XDocument built in memory has no
                    // namespace context, so all namespaces would otherwise be written to the
                    // root element as ns0:, ns1:, ns2: automatic prefixes.
                    new XAttribute(XNamespace.Xmlns + "ids", ns.NamespaceName),
                    new XAttribute(XNamespace.Xmlns + "xs", xs.NamespaceName),
                    new XAttribute(XNamespace.Xmlns + "xsi", xsi.NamespaceName),
                    new XAttribute(xsi + "schemaLocation", "http://standards.buildingsmart.org/IDS http://standards.buildingsmart.org/IDS/1.0/ids.xsd"),
                    new XElement(ns + "info",
                        new XElement(ns + "title", "Валидация категорий помещений по СП 12.13130.2009"),
                        new XElement(ns + "copyright", "FireCategories"),
                        new XElement(ns + "date", DateTime.UtcNow.ToString("yyyy-MM-dd"))
                    ),
                    new XElement(ns + "specifications",
                        selectedRooms.Select(room =>
                            new XElement(ns + "specification",
                                new XAttribute("ifcVersion", "IFC2X3 IFC4"),
                                new XAttribute("name", room.Name + " (" + room.LongName + ") — " + room.Category),
                                new XAttribute("description", "Категория по взрывопожарной и пожарной опасности у помещения с GlobalId = '" + room.GlobalId + "' должна быть указана — " + room.Category),
                                new XElement(ns + "applicability",
                                    new XAttribute("minOccurs", "1"),
                                    new XAttribute("maxOccurs", "unbounded"),
                                    new XElement(ns + "entity",
                                        new XElement(ns + "name",
                                            new XElement(ns + "simpleValue", "IFCSPACE")
                                        )
                                    ),
                                    new XElement(ns + "attribute",
                                        new XElement(ns + "name",
                                            new XElement(ns + "simpleValue", "GlobalId")
                                        ),
                                        new XElement(ns + "value",
                                            new XElement(ns + "simpleValue", room.GlobalId)
                                        )
                                    )
                                ),
                                new XElement(ns + "requirements",
                                    new XElement(ns + "property",
                                        new XAttribute("dataType", GetDataType(format)),
                                        new XElement(ns + "propertySet",
                                            new XElement(ns + "simpleValue", GetPropertySet(format))
                                        ),
                                        new XElement(ns + "baseName",
                                            new XElement(ns + "simpleValue", GetBaseName(format))
                                        ),
                                        new XElement(ns + "value",
                                            new XElement(ns + "simpleValue", room.Category)
                                        )
                                    )
                                )
                            )
                        ).ToArray(),
                        BuildAllSpacesSpecification(format)
                    )
                )
            );

            // Nothing is written until the full tree exists, so an exception while building leaves
            // no partial file.
            doc.Save(idsFilename);
        }

        // Generic specification – applies to every IfcSpace. If a room's IfcSpace has no category,
        // or holds a value outside of the allowed list, the model fails validation.
        private static XElement BuildAllSpacesSpecification(IdsExportFormat format)
        {
            // Applicability names only the IFCSPACE entity with no attribute filter, so it also
            // matches spaces already pinned by per-room specifications. The required value is an
            // xs:restriction with one enumeration per allowed code instead of a simpleValue, so
            // any of the nine codes passes.
            return new XElement(ns + "specification",
                new XAttribute("ifcVersion", "IFC2X3 IFC4"),
                new XAttribute("name", "Все помещения модели — категория должна быть указана"),
                new XAttribute("description", "У каждого помещения модели должно быть заполнено свойство «" + GetBaseName(format) + "» одним из значений: " + string.Join(", ", allowedCategories) + ". Помещения, добавленные в модель после расчета категорий, попадают только в эту проверку."),
                new XElement(ns + "applicability",
                    new XAttribute("minOccurs", "1"),
                    new XAttribute("maxOccurs", "unbounded"),
                    new XElement(ns + "entity",
                        new XElement(ns + "name",
                            new XElement(ns + "simpleValue", "IFCSPACE")
                        )
                    )
                ),
                new XElement(ns + "requirements",
                    new XElement(ns + "property",
                        new XAttribute("dataType", GetDataType(format)),
                        new XElement(ns + "propertySet",
                            new XElement(ns + "simpleValue", GetPropertySet(format))
                        ),
                        new XElement(ns + "baseName",
                            new XElement(ns + "simpleValue", GetBaseName(format))
                        ),
                        new XElement(ns + "value",
                            new XElement(xs + "restriction",
                                new XAttribute("base", "xs:string"),
                                allowedCategories.Select(category =>
                                    new XElement(xs + "enumeration",
                                        new XAttribute("value", category)
                                    )
                                ).ToArray()
                            )
                        )
                    )
                )
            );
        }

        /// <summary>
        /// Spb and Sverdlovsk share one property set name. Moscow and any unlisted format value get
        /// the same name through the default branch.
        /// </summary>
        public static string GetPropertySet(IdsExportFormat format)
        {
            switch (format)
            {
                case IdsExportFormat.Moscow:
                    return "Pset_SpaceFireSafetyRequirements";
                case IdsExportFormat.Spb:
                    return "Пожарные параметры";
                case IdsExportFormat.Sverdlovsk:
                    return "Пожарные параметры";
                // An enum member added without its own case gets the Moscow layout here and in the
                // two methods below.
                default:
                    return "Pset_SpaceFireSafetyRequirements";
            }
        }

        /// <summary>
        /// Each of the three formats names a different property. This name also appears in the
        /// catch-all specification's description, so the text matches the property being checked.
        /// </summary>
        public static string GetBaseName(IdsExportFormat format)
        {
            switch (format)
            {
                case IdsExportFormat.Moscow:
                    return "FireRiskFactor";
                case IdsExportFormat.Spb:
                    return "Категория пожарной и взрывопожарной опасности";
                case IdsExportFormat.Sverdlovsk:
                    return "Категория взрывопожарной опасности";
                default:
                    return "FireRiskFactor";
            }
        }

        /// <summary>
        /// Becomes the dataType attribute of every property requirement. The grouping matches
        /// GetPropertySet: Moscow and default give IFCLABEL, while Spb and Sverdlovsk give IFCTEXT.
        /// </summary>
        public static string GetDataType(IdsExportFormat format)
        {
            switch (format)
            {
                case IdsExportFormat.Moscow:
                    return "IFCLABEL";
                case IdsExportFormat.Spb:
                    return "IFCTEXT";
                case IdsExportFormat.Sverdlovsk:
                    return "IFCTEXT";
                default:
                    return "IFCLABEL";
            }
        }
    }
}
