/*
 * Buffers settings between the open model, the configuration bus and the settings UI.
 * OptionsGroupStoredInProject reads its values once, in its constructor, from the model's first
 * CProjectSettings object. It writes them back only when Save is called, and also pushes the
 * temperature and climate values to ConfigBus. ReportOptions keeps report section switches, the
 * zone-classification method and title-page texts, starting from built-in defaults and then
 * calling the inherited Load. The two enums supply display texts through their Description
 * attributes.
 */
using telrara;
using telrara.Buses;
using telrara.Model;
using telrara.Objects;
using categories.BaseClasses;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace categories.BaseClasses.ConfigBusBuffers {

    #region Temperature Methods
    /// <summary>
    /// Members are numbered 0, 1, 2 by declaration order, so inserting one in the middle changes
    /// the integer of every later member.
    /// </summary>
    public enum EDefaultTemperatureOption {
        [Description("По умолчанию"), FormerlySerializedAs("Температура по умолчанию")] byDefault,
        [Description("По климату для расчета")] byClimate,
        [Description("По регламенту")] byReglament,
    }
    #endregion

    #region ClassZone Methods
    /// <summary>
    /// PUE is 0 and FZ is 1; ReportOptions stores the chosen method as that integer and lists the
    /// pairs in ClassZoneMethodItems.
    /// </summary>
    public enum EClassZoneMethod {
        [Description("По приложению Д ТКП 474-2013")] PUE,
        [Description("По НП-082-07")] FZ
    }
    #endregion



    /// <summary>
    /// An instance stays bound to the settings object found when it was built, so a model opened
    /// later is not seen; create a new instance to read it.
    /// </summary>
    public class OptionsGroupStoredInProject {
        public OptionsGroupStoredInProject() {
            var model = ParameterBus.getParameter<IModel>("Model");

            if (model != null) {
                _projectSettings = model.getFirstObjectByClassName("CProjectSettings");
            }

            // With no model registered under "Model", or no CProjectSettings object in it, the
            // properties keep their type defaults: null strings, 0 for DefaultTemperatureOption
            // and 0.0 for AtmosphereTemperature.
            if (_projectSettings == null) {
                return;
            }

            this.FactoryName = _projectSettings.getPropertyValue<string>("FactoryName");
            this.FactoryAddress = _projectSettings.getPropertyValue<string>("FactoryAddress");
            this.ReportCoordinatorPost = _projectSettings.getPropertyValue<string>("ReportCoordinatorPost");
            this.ReportCoordinatorName = _projectSettings.getPropertyValue<string>("ReportCoordinatorName");
            this.DefaultTemperatureOption = _projectSettings.getPropertyValue<int>("DefaultTemperatureOption");
            this.ClimateRegion = _projectSettings.getPropertyValue<string>("ClimateRegion");
            this.ClimateCity = _projectSettings.getPropertyValue<string>("ClimateCity");
            this.AtmosphereTemperature = _projectSettings.getPropertyValue<double>("AtmosphereTemperature");
        }

        #region Content
        public string FactoryName { get; set; }
        public string FactoryAddress { get; set; }
        public string ReportCoordinatorPost { get; set; }
        public string ReportCoordinatorName { get; set; }

        public int DefaultTemperatureOption { get; set; }
        public string ClimateRegion { get; set; }
        public string ClimateCity { get; set; }

        public double AtmosphereTemperature;
        #endregion

        #region Utils
        /// <summary>
        /// Assigned only in the constructor; null turns Save into a no-op.
        /// </summary>
        private readonly IObject _projectSettings = null;
        /// <summary>
        /// Writes each buffered value back under the same property name used when reading, so a
        /// read followed by Save with no edits leaves the settings object's values as they were.
        /// </summary>
        public void Save() {
            if (_projectSettings == null) {
                return;
            }
            _projectSettings.setPropertyValue("FactoryName", FactoryName);
            _projectSettings.setPropertyValue("FactoryAddress", FactoryAddress);
            _projectSettings.setPropertyValue("ReportCoordinatorPost", ReportCoordinatorPost);
            _projectSettings.setPropertyValue("ReportCoordinatorName", ReportCoordinatorName);
            _projectSettings.setPropertyValue("DefaultTemperatureOption", DefaultTemperatureOption);
            // Only the temperature option and the three climate values are also published on
            // ConfigBus, each right after it is stored; the factory and coordinator fields go to
            // the settings object alone.
            ConfigBus.setParameter("DefaultTemperatureOption", DefaultTemperatureOption);
            _projectSettings.setPropertyValue("ClimateRegion", ClimateRegion);
            ConfigBus.setParameter("ClimateRegion", ClimateRegion);
            _projectSettings.setPropertyValue("ClimateCity", ClimateCity);
            ConfigBus.setParameter("ClimateCity", ClimateCity);
            _projectSettings.setPropertyValue("AtmosphereTemperature", AtmosphereTemperature);
            ConfigBus.setParameter("AtmosphereTemperature", AtmosphereTemperature);
        }
        #endregion
    }

    public class ReportOptions : OptionsGroup {

        /// <summary>
        /// Property initializers run before this body, so the defaults below are already set when
        /// Load runs, and any value it assigns replaces them.
        /// </summary>
        public ReportOptions() {
            Load();
        }

        /// <summary>
        /// Every section switch starts as true, so a fresh instance includes all sections until one
        /// is turned off.
        /// </summary>
        public bool IsIncludeRoomsAndBuildingsIntro { get; set; } = true;
        public bool IsIncludeRoomsCategoriesIntro { get; set; } = true;
        public bool IsIncludeBuildingsCategoriesIntro { get; set; } = true;
        public bool IsIncludeOutdoorsCategoriesIntro { get; set; } = true;

        public bool IsIncludeClassesPUEIntro { get; set; } = true;
        public bool IsIncludeClassesFZIntro { get; set; } = true;
        public bool IsIncludeObjectCommonInformation { get; set; } = true;
        public bool IsIncludeClassesPUEResults { get; set; } = true;
        public bool IsIncludeClassesFZResults { get; set; } = true;
        public bool IsIncludeRoomLoadingCharts { get; set; } = true;
        public bool IsIncludeBuildingPieCharts { get; set; } = true;
        public bool IsIncludeLskCalculation { get; set; } = true;
        /// <summary>
        /// Rebuilt on every read with one pair per EClassZoneMethod member: the key is the integer
        /// value and the value the localized text, giving (0, PUE text) and (1, FZ text).
        /// </summary>
        [NotSerializingConfigProperty]
        public List<KeyValuePair<int, string>> ClassZoneMethodItems => Enum.GetValues(typeof(EClassZoneMethod)).Cast<EClassZoneMethod>().Select(x => new KeyValuePair<int, string>((int)x, x.ToLocalizedString())).ToList();
        /// <summary>
        /// Holds the key of one ClassZoneMethodItems pair; the default FZ equals 1.
        /// </summary>
        public int ClassZoneMethod { get; set; } = (int)EClassZoneMethod.FZ;

        public bool IsIncludeCertificates { get; set; } = true;

        public string ReportOrganizationName { get; set; } = "/наименование организации-исполнителя/";
        public string ReportApprovePost { get; set; } = "/должность/";
        public string ReportApproveName { get; set; } = "И.О. Фамилия";
        public string ReportAuthorPost { get; set; } = "/должность/";
        public string ReportAuthorName { get; set; } = "И.О. Фамилия";
        /// <summary>
        /// Evaluated once per instance, at construction: {0:yyyy} keeps only the four-digit year of
        /// DateTime.Today after the literal prefix.
        /// </summary>
        public string ReportCity { get; set; } = string.Format("/Город/, {0:yyyy}", DateTime.Today);
    }
}
