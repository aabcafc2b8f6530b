/*
 * Defines the shared vocabulary of the categories model: enums for calculation options and result
 * classes, and interfaces for buildings, rooms, placements, loadings, substances, pipelines,
 * apparatus and charts. Most enum members carry a Description display text and a
 * FormerlySerializedAs string. Several enums give explicit integers, so member values do not
 * depend on declaration order. The interfaces form layers: a building returns its enabled rooms, a
 * room keeps distances between placements, and each loading updates its category and zone classes
 * against a placement passed in. Loadings and apparatus refer to a burnable substance, which keeps
 * the set of objects using it.
 */
using telrara;
using telrara.Objects;
using categories.BaseClasses.ConfigBusBuffers;
using categories.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

namespace categories.BaseClasses {
    #region Dust evalution methods
    /// <summary>
    /// Unknown is 0, so a default-initialized field of this type reads as Unknown.
    /// </summary>
    public enum TVdustOption {
        [Description("Неопределен"), FormerlySerializedAs("Неопределена")] Unknown,
        [Description("Задано пользователем"), FormerlySerializedAs("Задано пользователем по данным типа табл. Б.8 ГОСТ 1815.1-88")] ByUser,
        [Description("По совокупности конусов"), FormerlySerializedAs("По совокупности конусов при нормаьном законе распределения")] ByCone
    }

    #endregion

    #region TechApparate evalution methods
    /// <summary>
    /// Implicit values run from soManual = 0 to soNotDefined = 3. ITechApparate.SwitchOffMethod is
    /// a string–int pair, not this enum type.
    /// </summary>
    public enum TSwitchOffMethod {
        [Description("Вручную"), FormerlySerializedAs("Обслуживающим персоналом или автоматически установленной системой через 120 секунд")] soManual,
        [Description("Автоматически через 120 секунд"), FormerlySerializedAs("Быстродействующими автоматически действующими устройствами отключения через 120 cекунд")] soAutomatic120,
        [Description("Автоматически с заданным временем"), FormerlySerializedAs("Быстродействующими автоматически действующими устройствами отключения время, используемое при расчетах определяется пользователем")] soAutomaticX,
        [Description("Не определен"), FormerlySerializedAs("Метод не определен")] soNotDefined
    }
    #endregion

    #region TechApparate Liquid evalution methods
    /// <summary>
    /// Implicit values are vpAntione = 0, vpSuchkov = 1 and vpUser = 2.
    /// </summary>
    public enum TVaporPressureFormulaType {
        [Description("Антуана"), FormerlySerializedAs("Антуана A=-2292.34 B=-42.6193 C=8.9946")] vpAntione,
        [Description("Сучкова"), FormerlySerializedAs("Сучкова A=2292.34 B=-42.6193 C=-8.9946")] vpSuchkov,
        [Description("Заданная пользователем"), FormerlySerializedAs("Задана пользователем")] vpUser
    }
    #endregion

    #region Evaporation Surface
    public interface IEvaporationDevice : IObject {
        double Tvaporing { get; set; }
        double Mvapor { get; set; }
    }
    /// <summary>
    /// Adds Square and Mass to the evaporation base, and lets a surface be disabled and ordered
    /// like other model items.
    /// </summary>
    public interface IEvaporationSurface : IEvaporationDevice, IDeactivatableObject, IOrderedObject {
        double Square { get; set; }
        double Mass { get; set; }
    }
    #endregion

    #region Building evalution methods
    /// <summary>
    /// Values rise in declaration order: bcUnknown = 0, bcD = 1, bcG = 2, bcV = 3, bcB = 4, bcA =
    /// 5.
    /// </summary>
    public enum TBuildingCategory {
        [Description("Не определено"), FormerlySerializedAs("u")] bcUnknown = 0,
        [Description("Категория Д"), FormerlySerializedAs("D")] bcD,
        [Description("Категория Г"), FormerlySerializedAs("G")] bcG,
        [Description("Категория В"), FormerlySerializedAs("V")] bcV,
        [Description("Категория Б"), FormerlySerializedAs("B")] bcB,
        [Description("Категория А"), FormerlySerializedAs("A")] bcA
    }

    /// <summary>
    /// IBlock adds no members; it groups deactivation, ordering and image naming so IBuilding
    /// inherits them together.
    /// </summary>
    public interface IBlock : IDeactivatableObject, IOrderedObject, IImagedObject { }
    public interface IBuilding : IReportingObject, IBlock, IImagedObject {
        string Description { get; set; }
        bool IsNeedCalculateCategory { get; }
        double Square { get; set; }
        TBuildingCategory Category { get; set; }
        string LatexCode_Category { get; }
        string LatexCode_Charts { get; }
        /// <summary>
        /// Unlike the room and outdoor UpdateCategory methods, this one takes an exception list and
        /// a CancellationToken.
        /// </summary>
        void UpdateCategory(List<Exception> exceptions, System.Threading.CancellationToken cancellationToken);
        List<IRoom> GetEnabledRooms();
        /// <summary>
        /// Returns each enabled room paired with a string, where GetEnabledRooms returns the rooms
        /// alone.
        /// </summary>
        List<KeyValuePair<IRoom, string>> GetEnabledRoomsAndBlockNames();
        /// <summary>
        /// Applies categoryFilter to rooms and returns three values through out parameters rather
        /// than a result object.
        /// </summary>
        void GetRoomsOfCategoryInfo(Func<IRoom, bool> categoryFilter, out double roomsSquare, out double roomsRate, out bool isRoomsHaveAutomaticSystems);
    }
    #endregion

    #region ClassPUE
    /// <summary>
    /// Numbers are explicit and out of declaration order. Together the members use every integer
    /// from 0 to 15, so a new member needs 16 or above to stay distinct.
    /// </summary>
    public enum TClassPUE {
        [Description("Не определено"), FormerlySerializedAs("u")] cpUnknown = 0,//неопределенный класс взрывоопасной зоны
        [Description("Взрывоопасная зона класса В-Iб по ПУЭ"), FormerlySerializedAs("V1a_AmmiakPUE")] cpV1a = 13,
        [Description("Взрывоопасная зона класса В-Iа по ПУЭ"), FormerlySerializedAs("V1_AmmiakPUE")] cpV1 = 15,

        [Description("Взрывоопасная зона класса В-II а по ПУЭ"), FormerlySerializedAs("V2a_AmmiakPUE")] cpV2a = 12,
        [Description("Взрывоопасная зона класса В-II по ПУЭ"), FormerlySerializedAs("V2_AmmiakPUE")] cpV2 = 14,
        [Description("Взрывоопасная зона класса В-II а, Iб-Iа по ПУЭ"), FormerlySerializedAs("V1b_Take3_AmmiakPUE")] cpV1b_Ammiak = 8,
        [Description("Взрывоопасная зона класса В-II а, Iб-Iа по ПУЭ"), FormerlySerializedAs("V1b_Outdoor_Ammiak")] cpV1b_Outdoor_Ammiak = 9,

        [Description("Взрывоопасная зона класса В-IIб по ПУЭ"), FormerlySerializedAs("V1g_Take5_AmmiakPUE")] cpV1g = 4,
        [Description("Взрывоопасная зона класса В-IIб, Iб по ПУЭ"), FormerlySerializedAs("V1b_Take3_HydrogenPUE")] cpV1b_Hydrogen = 10,
        [Description("Взрывоопасная зона класса В-IIб, Iб по ПУЭ"), FormerlySerializedAs("V1b_Take4_LaboratoryPUE")] cpV1b_Laboratory = 11,

        [Description("Взрывоопасная зона класса П-I"), FormerlySerializedAs("P1_Take11_ElectricPumpLaboratoryPUE")] cpP1 = 7,
        [Description("Взрывоопасная зона класса П-IIа/П-I"), FormerlySerializedAs("P1_Take10_BottleExchangePUE")] cpP2a = 5,
        [Description("Взрывоопасная зона класса П-II"), FormerlySerializedAs("P2")] cpP2 = 6,
        [Description("Взрывоопасная зона класса П-III"), FormerlySerializedAs("P3")] cpP3 = 3,

        [Description("Нет взрывоопасных зон по ПУЭ"), FormerlySerializedAs("Name_NonePUE")] cpNone = 1,
        [Description("Нет взрывоопасных зон. Вытяжка из вытяжки из мед. кабинетов и лабораторий по ПУЭ"), FormerlySerializedAs("Name_NonePUE_Laboratory_Exhaust")] cpNone_LaboratoryExhaust = 2
    }
    #endregion

    #region ClassFZ
    /// <summary>
    /// Each member's integer is fixed explicitly and unrelated to its position. The values in use
    /// are 0, 10, 11, 30–33, 40, 50–52, 60, 61, 70, 80, 81, 90 and 91, so a new member must avoid
    /// these.
    /// </summary>
    public enum TClassFZ {
        //ИЗДЕЛИЯ ПИРОТЕХНИЧЕСКИЕ (взрывопожароопасные пиротехнические вещества и изделия с их применением)
        [Description("Не определено"), FormerlySerializedAs("u")] czUnknown = 0,
        [Description("Взрывоопасные зоны класса 0, 1, 2 по НПБ 105-03"), FormerlySerializedAs("0_NPB105")] cz0 = 91,
        [Description("Взрывоопасные зоны класса 20, 21, 22 по НПБ 105-03"), FormerlySerializedAs("20_NPB105")] cz20 = 90,

        //ГС (горючие газы и жидкости)
        [Description("Категория А по НПБ 105-03, ВзрывоПожароОпасная зона 1-го класса"), FormerlySerializedAs("1a")] cz1a = 81,
        [Description("Категория Г по НПБ 105-03, ВзрывоПожароОпасная зона 1-го класса"), FormerlySerializedAs("1g")] cz1g = 70,
        [Description("Категория А по НПБ 105-03, ВзрывоПожароОпасная зона 2-го класса"), FormerlySerializedAs("2a")] cz2a = 61,
        [Description("Категория Г по НПБ 105-03, ВзрывоПожароОпасная зона 2-го класса"), FormerlySerializedAs("2g")] cz2g = 40,

        //ГП (горючие пыли)
        [Description("По НП-082-07, ВзрывоПожароОпасная зона 1-го класса"), FormerlySerializedAs("21_NP082")] cz21 = 80,
        [Description("По НП-082-07, ВзрывоПожароОпасная зона 2-го класса"), FormerlySerializedAs("22_NP082")] cz22 = 60,

        [Description("Категория В-2b, В2-b-Лабораторная по НПБ 105-03"), FormerlySerializedAs("2b_Take9_Ammiak")] cz2b_Ammiak = 50,
        [Description("Категория В-2b, В2-b-Лабораторная по НПБ 105-03"), FormerlySerializedAs("2b_Take4_Laboratory")] cz2b_Laboratory = 52,
        [Description("Категория В-2b, В2-b-Лабораторная по НПБ 105-03"), FormerlySerializedAs("2b_Take3_Hydrogen")] cz2b_Hydrogen = 51,

        [Description("Категория П-I по НПБ 105-03 и НПБ 105-95"), FormerlySerializedAs("P1")] czP1 = 33,
        [Description("Категория П-IIа/П-I по НПБ 105-03 и НПБ 105-95"), FormerlySerializedAs("P1_Take10_BottleExchange")] czP2a = 31,
        [Description("Категория П-II по НПБ 105-03 и НПБ 105-95"), FormerlySerializedAs("P2")] czP2 = 32,
        [Description("Категория П-III по НПБ 105-03 и НПБ 105-95"), FormerlySerializedAs("P3")] czP3 = 30,

        [Description("Нет ВПЗ по НПБ 105-03"), FormerlySerializedAs("czNonePozha")] czNone = 10,

        [Description("Нет ВПЗ по НПБ 105-03. Вытяжка из вытяжки из мед. кабинетов и лабораторий"), FormerlySerializedAs("czNonePozha_LaboratoryExhaust")] czNone_LaboratoryExhaust = 11,
    }
    #endregion

    #region Out of Building evalution methods
    public enum TOutdoorCategory //Категория открытой технологической установки - Сейчас полностью дублирует TBuildingCategory
    {
        /// <summary>
        /// ocUnknown is 0 and the rest follow implicitly, from ocD = 1 up to ocA = 5.
        /// </summary>
        [Description("Не определено"), FormerlySerializedAs("u")] ocUnknown = 0,

        [Description("Категория Д"), FormerlySerializedAs("D")] ocD,
        [Description("Категория Г"), FormerlySerializedAs("G")] ocG,
        [Description("Категория В"), FormerlySerializedAs("V")] ocV,
        [Description("Категория Б"), FormerlySerializedAs("B")] ocB,
        [Description("Категория А"), FormerlySerializedAs("A")] ocA
    }

    /// <summary>
    /// Here Category is settable while CategoryByUser is read-only, the reverse of IRoom.
    /// </summary>
    public interface IOutdoorInstallation : IObjectWithSubstance, IObjectWithClassPUE, IReportingObject, IDeactivatableObject, IOrderedObject {
        double Tatm { get; set; }
        TOutdoorCategory Category { get; set; }
        TOutdoorCategory CategoryByUser { get; }
        string LatexCode_Category { get; }
        string LatexCode_ClassPUE { get; }
        void UpdateCategory();
        void UpdateClassPUE();
    }
    #endregion

    #region Rooms evalution methods
    /// <summary>
    /// None is 0, so a default-initialized field reads as None.
    /// </summary>
    public enum RoomFeature {
        None, Ventilation, CarService, CarParking, SupplyVentilation
    }
    /// <summary>
    /// rcUnknown is rcUnavailable + 1, that is 0, and the rest follow implicitly: rcD = 1, rcG = 2,
    /// rcV = 3, rcV4 = 4, rcV3 = 5, rcV2 = 6, rcV1 = 7, rcB = 8, rcA = 9. Changing rcUnavailable
    /// shifts every later value. A default-initialized field is rcUnknown, not rcUnavailable.
    /// </summary>
    public enum TRoomCategory {
        [Description("Недоступно"), FormerlySerializedAs("Unhandled")] rcUnavailable = -1,
        [Description("Не определено"), FormerlySerializedAs("u")] rcUnknown = rcUnavailable + 1,

        [Description("Категория Д"), FormerlySerializedAs("D")] rcD,
        [Description("Категория Г"), FormerlySerializedAs("G")] rcG,
        [Description("Категория В"), FormerlySerializedAs("V")] rcV,

        [Description("Категория В4"), FormerlySerializedAs("G")] rcV4,
        [Description("Категория В3"), FormerlySerializedAs("G")] rcV3,
        [Description("Категория В2"), FormerlySerializedAs("G")] rcV2,
        [Description("Категория В1"), FormerlySerializedAs("G")] rcV1,

        [Description("Категория Б"), FormerlySerializedAs("B")] rcB,
        [Description("Категория А"), FormerlySerializedAs("A")] rcA
    }

    /// <summary>
    /// Length, Width and Height are settable while Square, Ro, Vsv and Theta are read-only.
    /// </summary>
    public interface IRoom : IObjectWithClassPUE, IObjectWithClassFZ, IReportingObject, IDeactivatableObject, IOrderedObject {
        string Description { get; set; }
        double Length { get; set; }
        double Width { get; set; }
        double Height { get; set; }
        double CoverLowLevel { get; set; }
        double Square { get; }
        bool HaveAutomaticSystem { get; set; }
        bool HaveAutomaticVentilation { get; set; }
        double A_hour { get; set; }
        AirVelocityOption AirVelocityOption { get; }
        List<Tuple<string, string, double>> PlaceDistances { get; set; }
        double T { get; set; }
        double Ro { get; }
        double Vsv { get; }
        double Theta { get; }
        TRoomCategory CategoryByUser { get; set; }
        TRoomCategory Category { get; }
        bool isAnyPlacementSquareOver10 { get; }
        bool isLPlacementsSmall { get; }
        RoomFeature RoomFeature { get; }
        Dictionary<string, object> RoomsThatVentilationExtractingFrom { get; }
        bool IsServedRoomsListRequired { get; }

        /// <summary>
        /// getAllDistances returns entries resolved to IPlacement pairs. The other distance members
        /// address entries by two string ids.
        /// </summary>
        List<Tuple<IPlacement, IPlacement, double>> getAllDistances();
        bool isHaveDistance(string id1, string id2);
        void setDistance(string id1, string id2, double distance);
        void clearDistances();
        double getDistance(string id1, string id2);
        double getDistanceFrom(string id);
        void UpdateCategory();
        void UpdateClassPUE();
        void UpdateClassFZ();
        string LatexCode_Category { get; }
        string LatexCode_Charts { get; }
        string LatexCode_ClassPUE { get; }
        string LatexCode_ClassFZ { get; }
    }
    /// <summary>
    /// Square is read-only and Height settable; GetLoadingWithMinQ returns one single-substance
    /// loading.
    /// </summary>
    public interface IPlacement : IReportingObject, IDeactivatableObject, IOrderedObject {
        string Description { get; set; }
        double Square { get; }
        double Height { get; set; }
        double gsum { get; }
        bool isQ_above_064gH { get; }
        ISingleSubstanceLoading GetLoadingWithMinQ();
    }
    /// <summary>
    /// ByUser is 0, so a default-initialized field reads as ByUser.
    /// </summary>
    public enum AirVelocityOption {
        [Description("Задана пользователем"), FormerlySerializedAs("ByUser")] ByUser,
        [Description("Расчетная"), FormerlySerializedAs("Calculated")] Calculated
    }
    public enum ECalcZMethod {
        ByAppD,
        ByTable
    }
    #endregion

    #region Loadings evalution interfaces
    public interface IReportingObject : IObject {
        void Reset();
        string LatexCode { get; }
    }

    /// <summary>
    /// Does not derive from IObject, so types outside the model hierarchy can supply an image name
    /// as well.
    /// </summary>
    public interface IImagedObject {
        string ImageName { get; }
    }

    #region ILoading
    /// <summary>
    /// Each Update method receives the IPlacement per call; the interface itself holds no
    /// placement.
    /// </summary>
    public interface ILoading : IObjectWithClassPUE, IObjectWithClassFZ, IReportingObject, IDeactivatableObject, IImagedObject, IOrderedObject {
        void UpdateCategory(IPlacement placement);
        void UpdateClassPUE(IPlacement placement);
        void UpdateClassFZ(IPlacement placement);
        string LatexCode_Category { get; }
        string LatexCode_ClassPUE { get; }
    }
    #endregion

    #region Composite Loading
    /// <summary>
    /// UsingContainers is a HashSet, so each container appears in it at most once.
    /// </summary>
    public interface ICompositeLoading : IReportingObject, IImagedObject {
        HashSet<ICompositeLoadingContainer> UsingContainers { get; }
        string GetLatexTableOfLoadings(int rootQuantity);
    }

    /// <summary>
    /// A container is itself an ILoading; it refers to one composite loading and carries a
    /// read-only Quantity.
    /// </summary>
    public interface ICompositeLoadingContainer : ILoading {
        ICompositeLoading CompositeLoading { get; set; }
        int Quantity { get; }
    }

    public interface ICompositeLoadingManager : IObject, IImagedObject {
        List<ICompositeLoading> GetCompositeLoadingsOrderedByUsing();
    }
    #endregion

    #region Loading with class PUE
    /// <summary>
    /// ClassPUE is read-only at this level.
    /// </summary>
    public interface IObjectWithClassPUE : IObject {
        TClassPUE ClassPUE { get; }
    }
    #endregion

    #region Loading with class FZ
    /// <summary>
    /// ClassFZ is read-only at this level.
    /// </summary>
    public interface IObjectWithClassFZ : IObject {
        TClassFZ ClassFZ { get; }
    }
    #endregion

    #region Single substance loading
    public interface IObjectWithSubstance : IObject {
        string Description { get; set; }
        IBurnableSubstance Substance { get; set; }
        bool IsUsedAsFuel { get; }
        double m { get; }
        bool TrySelectSubstanceFromExisting();
    }

    /// <summary>
    /// Joins the loading contract with the substance contract, so a single-substance loading
    /// exposes both Description members through one name.
    /// </summary>
    public interface ISingleSubstanceLoading : ILoading, IObjectWithSubstance {
        double FullMassForCategoryV { get; }
        double GetLmin(double Hparam);
    }
    #endregion

    #region Explosion Loading
    /// <summary>
    /// Extended by the dust, gas, liquefied-gas and liquid loadings. Solid and nonburnable loadings
    /// derive from ISingleSubstanceLoading directly, so they have no dP, Z or CloudVolume.
    /// </summary>
    public interface IExplosionLoading : ISingleSubstanceLoading {
        double dP { get; }
        double Z { get; }
        bool isInGroupDP { get; }
        int MaxQuantityInGroup { get; }
        double CloudVolume { get; }
    }
    #endregion

    #region Dust Loading
    public interface IDustLoading : IExplosionLoading {
        bool isUseFormula23 { get; }
        double FullMdust { get; }
    }
    public interface IGasLoading : IExplosionLoading { }
    /// <summary>
    /// Extends IGasLoading, so it is also an IExplosionLoading.
    /// </summary>
    public interface ILiquefiedGasLoading : IGasLoading { }
    public interface ILiquidLoading : IExplosionLoading {
        double FullVolume { get; }
    }
    public interface ISolidLoading : ISingleSubstanceLoading { }
    public interface INonburnableLoading : ISingleSubstanceLoading { }
    #endregion
    #endregion

    #region Substances evalution interfaces
    #region ISubstance
    public interface ISubstance : IObject, IImagedObject {
        string SubstanceName { get; set; }
        string Alias { get; set; }
        string Description { get; set; }
        void ClearUsedPropertiesFlag();
    }
    #endregion

    #region IBurnableSubstance
    /// <summary>
    /// CheckProperties takes the list by ref, so an implementation may replace the caller's list
    /// object, not only add to it. UsingObjects is a set, so an object using this substance is held
    /// once.
    /// </summary>
    public interface IBurnableSubstance : ISubstance, IReportingObject {
        double H { get; set; }
        double psi { get; set; }
        double q { get; set; }
        bool CheckProperties(ref List<string> checkLst);
        HashSet<IObjectWithSubstance> UsingObjects { get; }
    }
    #endregion

    #region IVapor
    /// <summary>
    /// IVapor branches into ISingleVapor, IGas, ILiquid and IMixtureVapor; getRo and Z take the
    /// temperature as an argument.
    /// </summary>
    public interface IVapor : IBurnableSubstance {
        double M { get; set; }
        double Clow { get; set; }
        double getRo(double t);
        double Z(double t);
    }
    #endregion

    #region ISingleVapor
    public interface ISingleVapor : IVapor {
        double Pmax { get; set; }
        double C { get; }
        double beta { get; set; }
    }
    #endregion

    #region IGas
    /// <summary>
    /// getRo_gas returns a double and three strings through out parameters. IGas and ILiquid each
    /// declare Tkip, Ro_liquid, SpecificSquareInRoom and SpecificSquareRoomOut, so one class
    /// implementing both satisfies each pair with a single member of that name.
    /// </summary>
    public interface IGas : IVapor {
        double getRo_gas(double t, double p, out string result_, out string result_f, out string log);

        double Tkip { get; set; }
        double Ro_liquid { get; set; }
        double L_Jpermol { get; set; }
        double L_Jperkg { get; set; }
        double SpecificSquareInRoom { get; set; }
        double SpecificSquareRoomOut { get; set; }
    }
    #endregion

    #region ILiquid
    public interface ILiquid : IVapor {
        double Tvsp { get; set; }
        double Tkip { get; set; }
        double Ro_liquid { get; set; }
        double SpecificSquareInRoom { get; set; }
        double SpecificSquareRoomOut { get; set; }
        double A { get; set; }
        double B { get; set; }
        double Ca { get; set; }
        /// <summary>
        /// The StringBuilder parameter defaults to null, so a caller gets a log only by passing
        /// one.
        /// </summary>
        double Pn_Antoine(double t, System.Text.StringBuilder latexLog = null);
        double Pn_Suchkov(double t, System.Text.StringBuilder latexLog = null);
        double getNu(double v, double t);
    }
    #endregion

    public interface IMixtureVapor : IVapor { }
    public interface ISolid : IBurnableSubstance { }

    #region IDust
    public interface IDust : ISolid {
        double nkpv { get; set; }
    }
    #endregion
    #endregion

    #region Pipelines evalution interfaces
    /// <summary>
    /// V has no setter, unlike d and L.
    /// </summary>
    public interface IPipeline : IObject, IDeactivatableObject, IOrderedObject {
        double d { get; set; }
        double L { get; set; }
        double V { get; }
    }

    /// <summary>
    /// Inlet pipelines add q and outlet pipelines add nothing; only the gas variants add P.
    /// </summary>
    public interface IInPipeline : IPipeline
    {
        double q { get; set; }
    }

    public interface IOutPipeline : IPipeline
    {
    }

    public interface IOutPipelineGas : IOutPipeline {
        double P { get; set; }
    }

    public interface IInPipelineGas : IInPipeline {
        double P { get; set; }
    }
    public interface IInPipelineLiquid : IInPipeline { }
    public interface IOutPipelineLiquid : IOutPipeline { }
    #endregion

    #region TechApparate evalution interfaces
    /// <summary>
    /// SwitchOffMethod is a settable string–int pair rather than a TSwitchOffMethod value.
    /// </summary>
    public interface ITechApparate : IObjectWithSubstance {
        KeyValuePair<string, int> SwitchOffMethod { get; set; }
        double SwitchOffTime { get; set; }
    }

    #region TechApparate Gas evalution interfaces
    /// <summary>
    /// Gas and liquid apparatus both derive from ITechApparateVapor, which supplies V, t and the
    /// Vapor they use.
    /// </summary>
    public interface ITechApparateGas : ITechApparateVapor {
        double P { get; set; }
    }
    public interface ITechApparateLiquefiedGas : ITechApparateGas { }
    #endregion

    #region TechApparate Liquid evalution interfaces
    public interface ITechApparateLiquid : ITechApparateVapor {
        ILiquid Liquid { get; }
        KeyValuePair<string, int> VaporPressureFormulaType { get; }
        /// <summary>
        /// bWithAppLiquid defaults to false when the argument is omitted.
        /// </summary>
        List<IEvaporationSurface> GetEnabledSurfaces(bool bWithAppLiquid = false);
    }
    #endregion

    #region TechApparate Vapor based evalution interfaces
    public interface ITechApparateVapor : ITechApparate {
        double V { get; set; }
        double t { get; set; }
        IVapor Vapor { get; }
    }
    #endregion

    #region TechApparate Dust evalution interfaces
    /// <summary>
    /// ByUser is 0, so a default-initialized field reads as ByUser.
    /// </summary>
    public enum TRhoOption {
        ByUser, ByDiagram
    }
    /// <summary>
    /// Derives from ITechApparate directly, not ITechApparateVapor, so it has Mdust and Dust but no
    /// V or t.
    /// </summary>
    public interface ITechApparateDust : ITechApparate {
        double Mdust { get; set; }
        IDust Dust { get; }
        TRhoOption RhoOption { get; }
    }
    #endregion

    #endregion

    #region Charts
    public delegate void InputParameterChangeEvent();
    /// <summary>
    /// InputParameterObject is settable while InputParameter, its range and its step count are
    /// read-only. Points exposes (x, y) pairs as a read-only list, and SaveToPng returns a
    /// CustomChartUpdateException value as its result.
    /// </summary>
    public interface ICustomChart : IObject, IDeactivatableObject {
        IObject InputParameterObject { get; set; }
        IProperty InputParameter { get; }
        double InputParameterMinimum { get; }
        double InputParameterMaximum { get; }
        int InputParameterSteps { get; }
        void CheckParameters();
        void Calc();
        void Clear();
        IReadOnlyList<KeyValuePair<double, double>> Points { get; }
        string AxisXTitle { get; }
        string AxisYTitle { get; }
        Exceptions.CustomChartUpdateException SaveToPng(string filename);
    }

    /// <summary>
    /// Each method takes the object to draw and the target file name.
    /// </summary>
    public interface IChartRenderer {
        void SaveBuildingCategoriesChart(IBuilding building, string fileName);
        void SaveRoomLoadingChart(IRoom room, string fileName);
        void SaveCustomChart(ICustomChart chart, string fileName);
    }
    #endregion

    #region Calculators
    /// <summary>
    /// Each Description is the decimal as text, from 0.1 down to 0.000001; the underlying integers
    /// are 0 to 5, not those decimals.
    /// </summary>
    public enum EQC {
        [Description("0.1")] qc_0_1,
        [Description("0.05")] qc_0_05,
        [Description("0.01")] qc_0_01,
        [Description("0.003")] qc_0_003,
        [Description("0.001")] qc_0_001,
        [Description("0.000001")] qc_0_000001
    }
    #endregion
    /// <summary>
    /// Both events are parameterless Action delegates; GetMissingRequiredValues returns its result
    /// as a read-only list of strings.
    /// </summary>
    public interface IDynamicPropertiesCalculation {
        event Action PropertiesVisibilityChanged;
        event Action CalculationInvalidated;
        bool IsDialogProperty(IProperty property);
        void RefreshFromModel();
        IReadOnlyList<string> GetMissingRequiredValues();
    }

    public interface ISubstanceManager : IObject {
        void ClearUsedPropertiesFlag();
    }
}
