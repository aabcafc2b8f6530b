/*
 * Keeps an editable copy of the application settings: three values mirrored from the configuration
 * bus, three option groups, and a formatted atmosphere temperature. The constructor seeds the
 * fields from ConfigBus with defaults of true, true and 10 minutes and builds the option groups.
 * initialize then exposes the fields as named properties and applies the autosave interval to the
 * open model. Save pushes the groups and every registered property back to ConfigBus. When a model
 * is open, it then reapplies the autosave interval from the values just written.
 */
using telrara.Buses;
using telrara.Model;
using telrara.Objects;
using telrara.Properties;
using telrara.Common;
using categories.BaseClasses.ConfigBusBuffers;

using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Media.Animation;

namespace categories.BaseClasses
{
    /// <summary>
    /// Слой, содержащий темсплейт введённых пользователем параметров
    /// </summary>
    public class ConfigBusBuffer : CObject, INotifyPropertyChanged
    {
        #region Members
        /// <summary>
        /// Starts true and is overwritten by each assignment to AtmosphereTemperatureString, so it
        /// tells whether the last entered temperature was accepted.
        /// </summary>
        public bool isCanClose;

        /// <summary>
        /// These fields are bound through their name strings in initialize, so renaming one breaks
        /// its property binding.
        /// </summary>
        protected bool _IsCheckUpdatesEnabled;
        protected bool _IsAutoSaveEveryEnabled;
        protected int _AutoSaveEveryIntervalMinutes;
        #endregion

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region CObject
        public override string getDefaultName()
        {
            throw new NotImplementedException();
        }

        public override IObject castToParent(IObject obj)
        {
            throw new NotImplementedException();
        }

        public override void initialize()
        {
            base.initialize();
            // Drops the inherited Name and NumericID properties; because Save writes whatever
            // properties remain to ConfigBus, these two keys are never written.
            removeProperty("Name");
            removeProperty("NumericID");

            _name = Resources.DefaultValues;

            CBoolProperty isCheckUpdatesProp = new CBoolProperty("IsCheckUpdatesEnabled", this, "_IsCheckUpdatesEnabled")
            {
                DisplayName = Resources.IsCheckUpdatesEnabled
            };
            addProperty(isCheckUpdatesProp);
            addProperty(new CBoolProperty("IsAutoSaveEveryEnabled", this, "_IsAutoSaveEveryEnabled"));
            addProperty(new CIntProperty("AutoSaveEveryIntervalMinutes", this, "_AutoSaveEveryIntervalMinutes"));
            // Uses values already stored in ConfigBus rather than the fields, because
            // UpdateAutoSaveTimer reads the bus.
            UpdateAutoSaveTimer();
        }

        /// <summary>
        /// Синхронизирует данные со словарём-хранилищем, после чего заполняет его значениями из оперативной памяти
        /// </summary>
        public void Save()
        {
            Common.Save();
            Report.Save();
            StoredInProject.Save();

            foreach (IProperty item in getProperties())
            {
                ConfigBus.setParameter(item.Name, item.getValueAsObject());
            }

            // The timer update comes after the writes because it reads IsAutoSaveEveryEnabled and
            // the interval from ConfigBus, not from the fields.
            if (ParameterBus.getParameter<IModel>("Model") is not null)
                UpdateAutoSaveTimer();
        }

        private void UpdateAutoSaveTimer()
        {
            IModel Model = ParameterBus.getParameter<IModel>("Model");
            if (Model is not null)
            {
                string projectFileName = ParameterBus.getParameter("ProjectFileName", string.Empty);

                // Treated as writable when no project file exists yet, for example when the file
                // name is empty.
                bool hasFolderWritePermission = true;
                if (File.Exists(projectFileName))
                {
                    hasFolderWritePermission = Utils.HasFolderWritePermission(new FileInfo(projectFileName).DirectoryName);
                }


                // The interval is set to 0 when the project folder is not writable or autosave is
                // switched off. Otherwise the stored interval is used, falling back to the field
                // value.
                if (!hasFolderWritePermission || !ConfigBus.getParameter("IsAutoSaveEveryEnabled", true))
                    Model.SetTimeAutoSaveProject(0);
                else
                    Model.SetTimeAutoSaveProject(ConfigBus.getParameter("AutoSaveEveryIntervalMinutes", _AutoSaveEveryIntervalMinutes));
            }
        }

        #endregion

        #region IProperties

        public bool IsCheckUpdatesEnabled
        {
            get { return _IsCheckUpdatesEnabled; }
            set { _IsCheckUpdatesEnabled = value; }
        }

        public bool IsAutoSaveEveryEnabled
        {
            get { return _IsAutoSaveEveryEnabled; }
            set { _IsAutoSaveEveryEnabled = value; }
        }

        public int AutoSaveEveryIntervalMinutes
        {
            get { return _AutoSaveEveryIntervalMinutes; }
            set { _AutoSaveEveryIntervalMinutes = value; }
        }

        private readonly CDoubleProperty _atmosphereTemperatureProperty = new CDoubleProperty
        {
            DisplayName = Resources.AtmosphereTemperature,
            Format = "0.#",
            MeasureUnit = Resources.muDegree,
            MinValue = -60d,
            MaxValue = 100d,
        };
        public string AtmosphereTemperatureString
        {
            get
            {
                // The getter refreshes the helper property from StoredInProject on each read, so
                // the text always reflects the current stored value, formatted by the helper's
                // settings.
                _atmosphereTemperatureProperty.setValue(StoredInProject.AtmosphereTemperature);
                return _atmosphereTemperatureProperty.ToFormattedString();
            }
            set
            {
                // Only a value that setValue accepts reaches StoredInProject; a rejected entry
                // leaves the stored temperature unchanged and clears isCanClose.
                bool ok = _atmosphereTemperatureProperty.setValue(value);
                if (ok)
                    StoredInProject.AtmosphereTemperature = _atmosphereTemperatureProperty.getValue();
                isCanClose = ok;
            }
        }

        #endregion IProperties

        #region Config Buffers

        public CommonOptions Common { get; }

        public ReportOptions Report { get; }

        public OptionsGroupStoredInProject StoredInProject { get; }

        #endregion Config Buffers

        public ConfigBusBuffer() : base()
        {
            isCanClose = true;

            _IsCheckUpdatesEnabled = ConfigBus.getParameter("IsCheckUpdatesEnabled", true);
            _IsAutoSaveEveryEnabled = ConfigBus.getParameter("IsAutoSaveEveryEnabled", true);
            _AutoSaveEveryIntervalMinutes = ConfigBus.getParameter("AutoSaveEveryIntervalMinutes", 10);

            Common = new();
            Report = new();
            StoredInProject = new();
        }
    }
}
