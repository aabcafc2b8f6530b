using telrara.Buses;
using telrara.Objects;
using categories.BaseClasses.ConfigBusBuffers;
using System;

namespace categories.Objects
{
    /// <summary>
    /// Настройки проекта: Производственные объекты, параметры окружающей среды 
    /// </summary>
    public class CProjectSettings : CObject
    {
        #region  Save in base

        /// <summary>
        /// Название производственного объекта
        /// </summary>
        public String FactoryName = "Производственный объект";
        /// <summary>
        /// Адрес производственного объекта
        /// </summary>
        public String FactoryAddress = "/адрес объекта/";
        /// <summary>
        /// Должность того, кто утвержает отчет
        /// </summary>
        public String ReportCoordinatorPost = "/должность/";
        /// <summary>
        /// И.О. Фамилия того, кто утвержает отчет
        /// </summary>
        public String ReportCoordinatorName = "И.О. Фамилия";

        /// <summary>
        /// <see cref="DefaultTemperatureOption"/>
        /// </summary>
        protected Int32 _DefaultTemperatureOption = ConfigBus.isParameterExists("DefaultTemperatureOption") ?
                                                    ConfigBus.getParameter<Int32>("DefaultTemperatureOption") :
                                                    ConfigBus.isParameterExists("AtmosphereTemperature") ?
                                                        (ConfigBus.getParameter<double>("AtmosphereTemperature") == 61 ?
                                                            (int)EDefaultTemperatureOption.byDefault:
                                                            (int)EDefaultTemperatureOption.byClimate
                                                        ):
                                                        (int)EDefaultTemperatureOption.byDefault;
        /// <summary>
        /// Опция расчета температуры окружающей среды
        /// </summary>
        public EDefaultTemperatureOption DefaultTemperatureOption
        {
            // The option is persisted as the Int32 field _DefaultTemperatureOption, and this
            // property only casts it. The field initializer uses a stored
            // "DefaultTemperatureOption" parameter when there is one. Otherwise a stored
            // "AtmosphereTemperature" of exactly 61 (the same literal the AtmosphereTemperature
            // initializer passes as its default) gives byDefault, and any other stored value gives
            // byClimate. With neither parameter stored, the option is byDefault.
            get { return (EDefaultTemperatureOption)_DefaultTemperatureOption; }
            set { _DefaultTemperatureOption = (Int32)value; }
        }

        /// <summary>
        /// Климатический регион
        /// </summary>
        public String ClimateRegion = ConfigBus.getParameter<String>("ClimateRegion",String.Empty);
        /// <summary>
        /// Расчетный город в климатическом регионе
        /// </summary>
        public String ClimateCity = ConfigBus.getParameter<String>("ClimateCity", String.Empty);
        /// <summary>
        /// Температура окружающей среды
        /// </summary>
        public Double AtmosphereTemperature = ConfigBus.getParameter<Double>("AtmosphereTemperature", 61);
        
        #endregion

        #region Public/Internals methods

        /// <summary>
        /// Преобразовать перед тем, как установить родительский объект
        /// </summary>
        public override IObject castToParent(IObject obj)
        {
            // Project settings are never attached through a cast parent: this returns null for any
            // argument.
            return null;
        }
        /// <summary>
        /// Инициализация настроек проекта стандартными свойствами
        /// </summary>
        public override void initialize()
        {
            base.initialize();
            // Each property is bound to the field named by its third argument through nameof, so
            // renaming a field also changes the name under which the value is bound.
            addProperty(new CStringProperty(nameof(FactoryName), this, nameof(FactoryName)));
            addProperty(new CStringProperty(nameof(FactoryAddress), this, nameof(FactoryAddress)));
            addProperty(new CStringProperty(nameof(ReportCoordinatorPost), this, nameof(ReportCoordinatorPost)));
            addProperty(new CStringProperty(nameof(ReportCoordinatorName), this, nameof(ReportCoordinatorName)));
            // This property carries the enum's name but is bound to the Int32 backing field,
            // because it is a CIntProperty.
            addProperty(new CIntProperty(nameof(DefaultTemperatureOption), this, nameof(_DefaultTemperatureOption)));
            addProperty(new CStringProperty(nameof(ClimateRegion), this, nameof(ClimateRegion)));
            addProperty(new CStringProperty(nameof(ClimateCity), this, nameof(ClimateCity)));
            addProperty(new CDoubleProperty(nameof(AtmosphereTemperature), this, nameof(AtmosphereTemperature)));
        }
        /// <summary>
        /// Получить имя объекта по умолчанию (если <see cref="IObject.Name"/> пустое)
        /// </summary>
        public override string getDefaultName()
        {
            // A fixed, non-localized name used while Name is empty.
            return "CProjectSettings";
        }

        #endregion

    }
}
