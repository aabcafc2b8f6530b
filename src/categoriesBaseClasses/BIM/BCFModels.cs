/*
 * Data model for a BCF viewpoint that XmlSerializer writes as a VisualizationInfo document. The
 * root holds optional components, either or both camera kinds, markup lines, clipping planes and
 * bitmaps, and every geometric value is a BCFCameraPoint of three doubles. Callers fill the
 * properties, may call BuildComponents to derive selection and visibility from SelectionComponent,
 * and then serialize. A reference-typed member left null produces no element, while a double
 * member is always written, so a height or scale that was never set still appears as 0.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace categories.BIM
{
    /// <summary>
    /// Основной класс визуализации в BCF Viewpoint
    /// </summary>
    [XmlRoot("VisualizationInfo")]
    public class BCFVisualizationInfo
    {
        /// <summary>
        /// XmlSerializer requires a parameterless constructor on this type, so keep this one when
        /// adding others.
        /// </summary>
        public BCFVisualizationInfo() { }
        /// <summary>
        /// Sets only the Guid attribute; every other member stays null until the caller fills it.
        /// </summary>
        public BCFVisualizationInfo(string guid)
        {
            Guid = guid;
        }
        /// <summary>Внутренние поля для построения Components (не сериализуются)</summary>
        [XmlIgnore]
        public string SpacesVisible { get; set; }
        [XmlIgnore]
        public string SpaceBoundariesVisible { get; set; }
        [XmlIgnore]
        public string OpeningsVisible { get; set; }
        [XmlIgnore]
        public string SelectionComponent { get; set; }

        /// <summary>
        /// Written as an attribute of the root element; a null Guid leaves the attribute out.
        /// </summary>
        [XmlAttribute("Guid")]
        public string Guid { get; set; }

        [XmlElement("Components")]
        public BCFComponents Components { get; set; }

        [XmlElement("PerspectiveCamera")]
        public BCFPerspectiveCamera PerspectiveCamera { get; set; }

        [XmlElement("OrthogonalCamera")]
        public BCFOrthogonalCamera OrthogonalCamera { get; set; }

        [XmlElement("Lines")]
        public BCFLines Lines { get; set; }

        [XmlElement("ClippingPlanes")]
        public BCFClippingPlanes ClippingPlanes { get; set; }

        [XmlArray("Bitmaps")]
        [XmlArrayItem("Bitmap")]
        public List<BCFBitmap> Bitmaps { get; set; }

        /// <summary>
        /// Вызывает построение Components из внутренних полей.
        /// Если компонента выбора нет — селекция не задаётся, видимость по умолчанию.
        /// </summary>
        public void BuildComponents()
        {
            // Components that are already assigned take precedence: the method returns without
            // touching them, so a second call, or a call after setting Components by hand, changes
            // nothing.
            if (Components != null) return;

            Components = new BCFComponents();

            // Only a non-empty SelectionComponent yields a selected component. For example, "abc"
            // gives one Component with IfcGuid "abc", while null or "" takes the branch that
            // writes no Selection element.
            BCFComponent selComp = !string.IsNullOrEmpty(SelectionComponent)
                ? new BCFComponent { IfcGuid = SelectionComponent }
                : null;
            BCFComponent comp = selComp;

            if (comp != null)
            {
                // Показываем конкретный IFC-элемент с выделением
                Components.Selection = new BCFSelection
                {
                    Components = new List<BCFComponent> { comp }
                };
                // With a selection, DefaultVisibility is still "true", so the rest of the model
                // stays shown around the selected element.
                Components.Visibility = new BCFVisibility
                {
                    DefaultVisibility = "true"
                };
            }
            else
            {
                // Нет конкретных компонентов — показываем всё без выделения
                Components.Visibility = new BCFVisibility
                {
                    DefaultVisibility = "true"
                };
            }
        }
    }

    /// <summary>
    /// Container under VisualizationInfo; each of its three parts is left out of the XML when null.
    /// </summary>
    public class BCFComponents
    {
        [XmlElement("Selection")]
        public BCFSelection Selection { get; set; }

        [XmlElement("Visibility")]
        public BCFVisibility Visibility { get; set; }

        [XmlElement("Coloring")]
        public BCFColoring Coloring { get; set; }
    }

    public class BCFViewSetupHints
    {
        [XmlAttribute("SpacesVisible")]
        public string SpacesVisible { get; set; }

        [XmlAttribute("SpaceBoundariesVisible")]
        public string SpaceBoundariesVisible { get; set; }

        [XmlAttribute("OpeningsVisible")]
        public string OpeningsVisible { get; set; }
    }

    public class BCFSelection
    {
        /// <summary>
        /// XmlElement on a list writes one Component element per item directly inside Selection,
        /// with no wrapper element. Exceptions, Coloring, color components, clipping planes and
        /// lines use the same pattern.
        /// </summary>
        [XmlElement("Component")]
        public List<BCFComponent> Components { get; set; }
    }

    public class BCFComponent
    {
        /// <summary>
        /// IfcGuid is an attribute of each Component element, while the two tool fields become
        /// child elements only when non-null.
        /// </summary>
        [XmlAttribute("IfcGuid")]
        public string IfcGuid { get; set; }

        [XmlElement("OriginatingSystem")]
        public string OriginatingSystem { get; set; }

        [XmlElement("AuthoringToolId")]
        public string AuthoringToolId { get; set; }
    }

    public class BCFVisibility
    {
        [XmlAttribute("DefaultVisibility")]
        public string DefaultVisibility { get; set; }

        [XmlElement("ViewSetupHints")]
        public BCFViewSetupHints ViewSetupHints { get; set; }

        [XmlElement("Exceptions")]
        public BCFExceptions Exceptions { get; set; }
    }

    public class BCFExceptions
    {
        [XmlElement("Component")]
        public List<BCFComponent> Components { get; set; }
    }

    public class BCFColoring
    {
        [XmlElement("Color")]
        public List<BCFColor> Colors { get; set; }
    }

    public class BCFColor
    {
        [XmlAttribute("Color")]
        public string ColorValue { get; set; }

        [XmlElement("Components")]
        public BCFColorComponents Components { get; set; }
    }

    public class BCFColorComponents
    {
        [XmlElement("Component")]
        public List<BCFComponent> Items { get; set; }
    }

    public class BCFBitmap
    {
        [XmlElement("Format")]
        public string Format { get; set; }

        [XmlElement("Reference")]
        public string Reference { get; set; }

        [XmlElement("Location")]
        public BCFCameraPoint Location { get; set; }

        [XmlElement("Normal")]
        public BCFCameraPoint Normal { get; set; }

        [XmlElement("Up")]
        public BCFCameraPoint Up { get; set; }

        /// <summary>
        /// Height is a double, so it is always emitted, even when it was never set.
        /// </summary>
        [XmlElement("Height")]
        public double Height { get; set; }
    }

    /// <summary>
    /// One three-double type serves both for positions and for the direction, normal and up
    /// vectors; nothing here normalizes its values.
    /// </summary>
    public class BCFCameraPoint
    {
        [XmlElement("X")]
        public double X { get; set; }

        [XmlElement("Y")]
        public double Y { get; set; }

        [XmlElement("Z")]
        public double Z { get; set; }
    }

    public class BCFPerspectiveCamera
    {
        public BCFPerspectiveCamera() { }

        /// <summary>
        /// Copies each Vector's X, Y and Z into a new BCFCameraPoint and stores the field of view
        /// exactly as passed.
        /// </summary>
        public BCFPerspectiveCamera(Vector viewPoint, Vector direction, Vector upVector, double fieldOfView)
        {
            CameraViewPoint = new BCFCameraPoint { X = viewPoint.X, Y = viewPoint.Y, Z = viewPoint.Z };
            CameraDirection = new BCFCameraPoint { X = direction.X, Y = direction.Y, Z = direction.Z };
            CameraUpVector = new BCFCameraPoint { X = upVector.X, Y = upVector.Y, Z = upVector.Z };
            FieldOfView = fieldOfView;
        }

        [XmlElement("CameraViewPoint")]
        public BCFCameraPoint CameraViewPoint { get; set; }

        [XmlElement("CameraDirection")]
        public BCFCameraPoint CameraDirection { get; set; }

        [XmlElement("CameraUpVector")]
        public BCFCameraPoint CameraUpVector { get; set; }

        [XmlElement("FieldOfView")]
        public double FieldOfView { get; set; }
    }

    public class BCFOrthogonalCamera
    {
        [XmlElement("CameraViewPoint")]
        public BCFCameraPoint CameraViewPoint { get; set; }

        [XmlElement("CameraDirection")]
        public BCFCameraPoint CameraDirection { get; set; }

        [XmlElement("CameraUpVector")]
        public BCFCameraPoint CameraUpVector { get; set; }

        /// <summary>
        /// Like FieldOfView, this scale is a double and is therefore always written.
        /// </summary>
        [XmlElement("ViewToWorldScale")]
        public double ViewToWorldScale { get; set; }
    }

    public class BCFClippingPlanes
    {
        [XmlElement("ClippingPlane")]
        public List<BCFClippingPlane> Items { get; set; }
    }

    /// <summary>
    /// A clipping plane is a point on the plane plus its direction, both stored as BCFCameraPoint.
    /// </summary>
    public class BCFClippingPlane
    {
        [XmlElement("Location")]
        public BCFCameraPoint Location { get; set; }

        [XmlElement("Direction")]
        public BCFCameraPoint Direction { get; set; }
    }

    public class BCFLines
    {
        [XmlElement("Line")]
        public List<BCFLine> Items { get; set; }
    }

    public class BCFLine
    {
        [XmlElement("StartPoint")]
        public BCFCameraPoint StartPoint { get; set; }

        [XmlElement("EndPoint")]
        public BCFCameraPoint EndPoint { get; set; }
    }
}
