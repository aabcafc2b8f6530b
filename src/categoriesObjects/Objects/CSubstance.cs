/*
 * Base for substances held by the substance manager. initialize registers the identification
 * properties: a read-only SubstanceName, Alias, Description and a hidden Order. Each public setter
 * writes through setPropertyValue on the matching property rather than setting the field.
 * castToParent always redirects to the model's first ISubstanceManager, whatever object is
 * offered. Property Tag values serve as used flags: ClearUsedPropertiesFlag sets every Tag to 0
 * and then marks SubstanceName and Description with 1, and UseProperty marks other properties
 * afterwards.
 */
using System.Collections.Generic;

using telrara;
using telrara.Objects;

using categories.BaseClasses;

namespace categories.Objects
{
    public abstract class CSubstance : CObject, ISubstance
    {
        #region Image

        public abstract string ImageName { get; }

        #endregion

        #region _SubstanceName

        /// <summary>
        /// Уникальное имя риски в рамках однотипных объектов
        /// </summary>
        protected string _SubstanceName = string.Empty;

        public string SubstanceName
        {
            get { return _SubstanceName; }
            set
            {
                setPropertyValue("SubstanceName", value);
            }
        }

        #endregion

        #region Alias

        protected string _Alias = string.Empty;
        public string Alias
        {
            get { return _Alias; }
            set
            {
                setPropertyValue("Alias", value);
            }
        }

        #endregion

        public override string ObviousName
        {
            get { return _SubstanceName; }
        }

        #region _Description

        /// <summary>
        /// Комментарии к расчету
        /// </summary>
        protected string _Description = string.Empty;

        public string Description
        {
            get { return _Description; }
            set
            {
                setPropertyValue("Description", value);
            }
        }

        #endregion

        #region _order

        /// <summary>
        /// Starts at -1, and the property carrying it is hidden from the editor.
        /// </summary>
        protected int _order = -1;

        public int Order
        {
            get { return _order; }
            set
            {
                setPropertyValue("Order", value);
            }
        }

        #endregion

        #region Конструкторы

        public CSubstance() :
            base()
        { }

        public CSubstance(string name)
            : this()
        {
            // Sets both the object name and SubstanceName, so ObviousName shows the given name at
            // once.
            _name = name;
            _SubstanceName = name;
        }

        #endregion

        #region Реализация методов и свойств интерфейса IObject

        public override void initialize()
        {
            base.initialize();

            getProperty("Name").IsVisible = false;

            //_SubstanceName
            addProperty(new CStringProperty(
                "SubstanceName",
                this,
                "_SubstanceName",
                (x) =>
                {
                    x.DisplayName = telrara.Properties.Resources.Name;
                    // This is read-only only in the editor; code can still change the value
                    // through the SubstanceName setter.
                    x.IsReadOnly = true;
                    x.Category = "00_Identification";
                    x.MinWidthEditField = 350;
                }
                ));

            //_Alias
            addProperty(new CStringProperty(
                "Alias",
                this,
                "_Alias",
                (x) =>
                {
                    x.DisplayName = categories.Properties.Resources.Alias;
                    x.Category = "00_Identification";
                    x.MinWidthEditField = 350;
                }
                ));

            //_Description
            addProperty(new CTextProperty(
                "Description",
                this,
                "_Description",
                (x) =>
                {
                    x.DisplayName = categories.Properties.Resources.Description;
                    x.Category = "00_Identification";
                    x.WidthEditField = 350;
                }
                ));

            //_order
            addProperty(new CIntProperty(
                "Order",
                this,
                "_order",
                (x) =>
                {
                    x.Category = "Order";
                    x.DisplayName = "Order";
                    x.IsVisible = false;
                }
                ));
        }

        #endregion

        public override IObject castToParent(IObject obj)
        {
            // The offered object is used only to reach its model.
            return obj.Model.getFirstObject<ISubstanceManager>();
        }

        public void ClearUsedPropertiesFlag()
        {
            IEnumerable<IProperty> lst = getProperties();
            foreach (IProperty p in lst)
            {
                p.Tag = 0;
            }

            // Relies on initialize having added both properties. These two always end up flagged
            // as used, whatever UseProperty calls follow.
            getProperty("SubstanceName").Tag = 1;
            getProperty("Description").Tag = 1;
        }

        protected void UseProperty(string propName)
        {
            IProperty p = getProperty(propName);
            // A name with no matching property is ignored.
            if (p != null)
            {
                p.Tag = 1;
            }
        }
    }
}
