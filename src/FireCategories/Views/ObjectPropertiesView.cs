/*
 * Extends the property view so that rooms also show their IFC identification properties, and
 * chooses the editor controls for this module's property types. After the base builds the property
 * bar, each visible IFC property is added to the IFC category panel with an editor linked to it.
 */
using System;
using System.Linq;

using System.Windows;
using System.Security.Policy;
using System.Windows.Controls;

using telrara.Controls;
using telrara.Common;
using telrara.Controls.PropertyEditors;

using telrara.Model;
using telrara.Executors;
using telrara.Info;

using telrara.Views;
using telrara.Buses;
using telrara.Objects;

using categories.Controls;
using categories.Controls.PropertyEditors;

using categories.BaseClasses;
using categories.BaseClasses.Properties;
using categories.BIM;

namespace categories.Views
{
    public class ObjectPropertiesView : CPropertyView
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("pbrProperties");
            addComponentName("stpTopChartSettings");
        }

        public override bool isCreatable()
        {
            return true;
        }

        protected override void updateProperties()
        {
            base.updateProperties();
            IRoom? room = getCurrentObject() as IRoom;
            if( room is not null )
                AddIfcProperties(room);
        }

        private void AddIfcProperties(IRoom room)
        {
            IIfcIdentification? ifc_id = room.getChild<IIfcIdentification>() as IIfcIdentification;
            // Each of these lookups ends the method quietly on failure: a room with no IFC child,
            // a bar with no IFC category, or a panel that is not an ICategoryPanel.
            if( ifc_id is null )
                return;

            UIElement? category_panel;
            if( !_propertyBar.TryGetCategoryPanel((int)PrGroupId.IFC, out category_panel) )
                return;

            ICategoryPanel? property_panel = category_panel as ICategoryPanel;
            if( property_panel is null )
                return;

            foreach( IProperty prop in ifc_id.getProperties().Where(x => x.IsVisible) )
            {
                UIElement? property_editor = getPropertyEditor(prop);
                // An editor that is not an IPropertyEditor is still added, only without
                // LinkedProperty set.
                IPropertyEditor? editor = property_editor as IPropertyEditor;
                if( editor is not null )
                    editor.LinkedProperty = prop;
                if( property_panel is not null )
                    property_panel.addPropertyEditor(property_editor);
            }
        }

        protected override UIElement getPropertyEditor(IProperty property)
        {
            // A set EditorType takes precedence over all the type checks below. It is read as
            // "assembly,class name", and the parts are used exactly as split, without trimming.
            if( property.EditorType is not null )
            {
                UIElement? ret = null;
                // Any failure, such as fewer than two parts or a type that cannot be loaded, is
                // swallowed and null is returned. A created object that is not a UIElement also
                // gives null.
                try
                {
                    string[] lst = property.EditorType.Split(new char[] { ',' });
                    string class_assembly = lst[0];
                    string class_name = lst[1];
                    ret = Activator.CreateInstance(class_assembly, class_name).Unwrap() as UIElement;
                }
                catch
                {
                }
                return ret;
            }

            // Checks run in order and the first matching type wins; anything unmatched falls back
            // to the base editor choice.
            if( property is CDBFlammableSubstancesProperty )
                return new CDBFlammableSubstancesPropertyEditor();

            if( property is CListTupleProperty )
                return new CPlacementDistancesPropertyEditor();

            if( property is CIntProperty )
                return new IntPropertyEditor();

            if( property is CLinkProperty || property is CComboBoxLinkToPropertyProperty )
                return new LinkPropertyEditor();

            return base.getPropertyEditor(property);
        }
    }
}
