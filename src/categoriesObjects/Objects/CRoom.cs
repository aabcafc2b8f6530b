/*
 * Models one room of a building model: it holds the room's geometry, air and ventilation inputs as
 * fields bound to named editor properties, and from them derives the room's fire-hazard category
 * and its zone classes under two rule sets (ClassPUE and ClassFZ). UpdateCategory takes the
 * highest category of the enabled child placements, or for ventilation-equipment rooms applies
 * flag rules and the categories of the served rooms; UpdateClassPUE and UpdateClassFZ do the same
 * for zone classes. Each step appends LaTeX text to its own StringBuilder, and LatexCode joins
 * them, so Reset must clear the buffers before a new run. Ventilation rooms read Category in their
 * zone-class step, and the FZ summary prints ClassPUE and its upgrade flag, so the order is
 * UpdateCategory, then UpdateClassPUE, then UpdateClassFZ. UpdatePropertiesCondition shows or
 * hides editor properties according to CategoryByUser, RoomFeature and the ventilation flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using telrara.Exceptions;
using telrara.Model;
using telrara.Buses;
using telrara.Objects;
using telrara.Objects.Properties;
using categories.BaseClasses;
using categories.BaseClasses.Properties;
using categories.Properties;
using LaTeX;
using categories.Objects.AdditionalCalculation;
using categories.Exceptions;

namespace categories.Objects
{
    public partial class CRoom : CObject, IRoom, IObjectWithClassPUE, IObjectWithClassFZ, IReportingObject,
        IDeactivatableObject, IOrderedObject, IImagedObject
    {
        /// <summary>
        /// Backing field for HaveAutomaticSystem; initialize binds it to the "HaveAutomaticSystem"
        /// property by the field's name string, so renaming the field means changing that string
        /// too.
        /// </summary>
        protected bool _isHaveAutomaticSystem;

        /// <summary>
        /// Written only inside the Ro getter and bound by name to the hidden "Ro" report property,
        /// so it holds whatever the last read of Ro computed from T.
        /// </summary>
        private double _Ro;

        /// <summary>
        /// Свободный объём помещения (м3), базир. на _Square, _Height и _Theta
        /// </summary>
        private double _Vsv;

        #region Поля свойств
        protected string _Description = "";
        /// <summary>
        /// Starts enabled; the IsEnabled setter and CheckDeactivatedAfterSetParent write it, and
        /// CategoryByUserUpdate passes it back through the setter so that child enabling is worked
        /// out again for the new category.
        /// </summary>
        protected bool _IsEnabled = true;
        #endregion

        #region Отчёт в LaTeX
        /// <summary>
        /// Category section of the report, filled by UpdateCategory and its ventilation helpers and
        /// emptied only by Reset; ImageName also checks its length to tell a failed calculation
        /// from one that never ran.
        /// </summary>
        protected StringBuilder _latexCategory = new StringBuilder();
        /// <summary>
        /// Holds only the room loading chart figure, added when a model and a chart renderer are
        /// both present.
        /// </summary>
        protected StringBuilder _latexCharts = new StringBuilder();
        /// <summary>
        /// Zone class text for the ClassPUE rule set, written by UpdateClassPUE and
        /// CalculateClassPUEOfVentilationRoom.
        /// </summary>
        protected StringBuilder _latexClassPUE = new StringBuilder();
        /// <summary>
        /// Zone class text for the ClassFZ rule set; the zone size paragraphs for both rule sets,
        /// added through AddZoneSize, go here as well.
        /// </summary>
        protected StringBuilder _latexClassFZ = new StringBuilder();
        /// <summary>
        /// Builds the full room report in a fixed order: category, charts, ClassPUE, ClassFZ and
        /// then the LSK calculation; each part may be empty.
        /// </summary>
        public string LatexCode => LatexCode_Category + LatexCode_Charts + LatexCode_ClassPUE + LatexCode_ClassFZ + LatexCode_Lsk;

        public string LatexCode_Lsk
        {
            get
            {
                // The LSK text is included only when the calculation flag is set and the current
                // category is A or Б; after a category change to anything else it drops out even
                // though the child calculation still exists.
                if (_IsSLskCalculated &&
                    (_Category == TRoomCategory.rcA ||
                    _Category == TRoomCategory.rcB))
                {
                    // The room may have no CLskCalculation child, so a null result gives an empty
                    // string instead of a report.
                    CLskCalculation c = getChildCast<CLskCalculation>();
                    if (c != null)
                        return c.LatexReport;
                }
                return string.Empty;
            } // get LatexCode_Lsk

        } // LatexCode_Lsk

        public string LatexCode_Category => _latexCategory.ToString();
        public string LatexCode_Charts => _latexCharts.ToString();
        public string LatexCode_ClassPUE => _latexClassPUE.ToString();
        public string LatexCode_ClassFZ => _latexClassFZ.ToString();


        #endregion

        #region Геометрия
        /// <summary>
        /// NaN marks the length as not entered yet, and the getter throws instead of returning it.
        /// Square and Length changes recompute _Width from this value, and GetAirVelocity reads
        /// Length when the velocity has to be calculated.
        /// </summary>
        private double _Length = Double.NaN;
        public double Length
        {
            get
            {
                // An undefined length surfaces here as PropertyIsNotDefinedException;
                // GetAirVelocity reaches this when ventilation is on and the velocity option is
                // Calculated.
                if (double.IsNaN(_Length))
                    throw new PropertyIsNotDefinedException(getProperty("Length"));
                return _Length;
            }

            set => this.setPropertyValue("Length", value);
        } // Length

        /// <summary>
        /// Derived value, never typed in (the property is read-only): the Square and Length
        /// OnChange handlers keep it equal to Square / Length, for example 800 / 40 = 20 m. It
        /// stays NaN until one of those handlers runs with a known length.
        /// </summary>
        protected double _Width = Double.NaN;
        public double Width
        {
            get
            {
                if (double.IsNaN(_Width))
                    throw new PropertyIsNotDefinedException(getProperty("Length"));
                return _Width;
            }

            set => this.setPropertyValue("Width", value);
        } // Width

        /// <summary>
        /// Default 6 m, the same as _CoverLowLevel; UpdatePropertiesCondition lowers CoverLowLevel
        /// whenever it ends up above this height.
        /// </summary>
        protected double _Height = 6;
        public double Height
        {
            get
            {
                return _Height;
            }

            set => this.setPropertyValue("Height", value);
        } // Height

        /// <summary>
        /// OnChange handler for both Height and CoverLowLevel; running the full visibility update
        /// with children also applies the CoverLowLevel clamp at its start.
        /// </summary>
        private void HeightUpdate(object obj)
        {
            UpdatePropertiesCondition(true);
        } // HeightUpdate

        /// <summary>
        /// Recomputes which editor properties are visible. A category chosen by the user (any value
        /// other than rcUnknown, rcUnavailable included) hides the calculation inputs, and a
        /// ventilation-equipment room hides geometry and air inputs and shows the served rooms list
        /// and the exhaust or supply flags instead. Several flags only appear when a parent flag is
        /// on. Handlers call this after each change that affects these rules.
        /// </summary>
        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            // Clamps the cover height to the room height on the field itself, so no setter or
            // OnChange handler runs again; for example Height 4 and CoverLowLevel 6 leave
            // CoverLowLevel at 4.
            if (_CoverLowLevel > _Height)
                _CoverLowLevel = _Height;

            // Treats every choice other than rcUnknown as set by the user, so even rcUnavailable
            // hides the calculation inputs below.
            bool isCategoryByUser = (CategoryByUser != TRoomCategory.rcUnknown);
            bool isVentilationRoom = RoomFeatureExtentions.IsVentilationRoom(RoomFeature);

            // temperature
            IProperty p = getProperty("T");
            if (p != null)
                p.IsVisible = !isCategoryByUser && !isVentilationRoom;

            IProperty pHaveAutomaticSystem = getProperty("HaveAutomaticSystem");
            // The automatic extinguishing flag stays visible for user-chosen categories and is
            // hidden only for the category that marks the room as not subject to categorisation.
            if (pHaveAutomaticSystem != null)
                pHaveAutomaticSystem.IsVisible = !(CategoryByUser == TRoomCategory.rcUnavailable);

            IProperty pHaveAutomaticVentilation = getProperty("HaveAutomaticVentilation");
            if (pHaveAutomaticVentilation != null)
            {
                pHaveAutomaticVentilation.IsVisible = !isCategoryByUser && !isVentilationRoom;
                // The air-exchange rate appears only while its checkbox is both visible and
                // ticked, because GetAirVelocity reads A_hour only when HaveAutomaticVentilation
                // is true.
                IProperty pA_hour = getProperty("A_hour");
                if (pA_hour != null)
                    pA_hour.IsVisible = pHaveAutomaticVentilation.IsVisible && HaveAutomaticVentilation && !isVentilationRoom;
            }

            //расстояния между участками
            IProperty p1 = getProperty("PlaceDistances");
            // Distances between placements matter only with at least two placements, so a room
            // with one placement never shows the table.
            if (p1 != null)
                p1.IsVisible = !isCategoryByUser && 
                    this.getChildsCast<IPlacement>().Count > 1 && !isVentilationRoom;

            //Геометрия
            p1 = getProperty("Height");
            if (p1 != null)
                p1.IsVisible = !isCategoryByUser && !isVentilationRoom;

            p1 = getProperty("CoverLowLevel");
            if (p1 != null)
                p1.IsVisible = !isCategoryByUser && !isVentilationRoom;

            p1 = getProperty("Theta");
            if (p1 != null)
                p1.IsVisible = !isCategoryByUser && !isVentilationRoom;

            //скорость воздушного потока
            UpdateSLskVisibility();
            // Must run after UpdateSLskVisibility, because the Length and Width decision reads
            // whether SLsk is currently visible.
            UpdateLengthAndWidthPropertiesCondition();

            IProperty pRoomFeature = getProperty("RoomFeature");
            if (pRoomFeature != null)
                pRoomFeature.IsVisible = !isCategoryByUser;

            IProperty pRoomListOfServedRooms = getProperty("RoomsThatVentilationExtractingFrom");
            // The served rooms list is offered only for ventilation-equipment rooms whose category
            // is still calculated.
            if (pRoomListOfServedRooms != null)
                pRoomListOfServedRooms.IsVisible = !isCategoryByUser & isVentilationRoom;

            // Compares RoomFeature with the exact Ventilation value, so the exhaust flags below
            // stay hidden for SupplyVentilation rooms even though those also count as ventilation
            // rooms through IsVentilationRoom.
            bool isExhaustRoom = !isCategoryByUser && RoomFeature == RoomFeature.Ventilation;

            IProperty pVentEjectorsOutdoorAir = getProperty("VentEjectorsOutdoorAir");
            if (pVentEjectorsOutdoorAir != null)
                pVentEjectorsOutdoorAir.IsVisible = isExhaustRoom;

            IProperty pVentEjectorsFromRooms = getProperty("VentEjectorsFromRooms");
            if (pVentEjectorsFromRooms != null)
                pVentEjectorsFromRooms.IsVisible = isExhaustRoom;

            IProperty pVentLocalSuction = getProperty("VentLocalSuction");
            if (pVentLocalSuction != null)
                pVentLocalSuction.IsVisible = isExhaustRoom;

            IProperty pVentWetDustCollectors = getProperty("VentWetDustCollectors");
            // Wet dust collectors only refine the local suction case, so the flag shows only when
            // VentLocalSuction is ticked; the OnChange handler of VentLocalSuction reruns this
            // method to keep it in step.
            if (pVentWetDustCollectors != null)
                pVentWetDustCollectors.IsVisible = isExhaustRoom && VentLocalSuction;

            IProperty pVentServesDomesticRooms = getProperty("VentServesDomesticRooms");
            if (pVentServesDomesticRooms != null)
                pVentServesDomesticRooms.IsVisible = isExhaustRoom;

            // Supply flags below appear only when the feature is exactly SupplyVentilation and the
            // category is calculated.
            bool isSupplyRoom = !isCategoryByUser && RoomFeature == RoomFeature.SupplyVentilation;

            IProperty pSupplyOilUnits = getProperty("SupplyOilUnits");
            if (pSupplyOilUnits != null)
                pSupplyOilUnits.IsVisible = isSupplyRoom;

            IProperty pSupplyRecirculation = getProperty("SupplyRecirculation");
            if (pSupplyRecirculation != null)
                pSupplyRecirculation.IsVisible = isSupplyRoom;

            IProperty pSupplyRecirculationSafeAir = getProperty("SupplyRecirculationSafeAir");
            // The safe-air exception only applies to recirculation, so it is shown only while
            // SupplyRecirculation is ticked; that property's OnChange handler reruns this method.
            if (pSupplyRecirculationSafeAir != null)
                pSupplyRecirculationSafeAir.IsVisible = isSupplyRoom && SupplyRecirculation;

            IProperty pSupplyExhaustUnits = getProperty("SupplyExhaustUnits");
            if (pSupplyExhaustUnits != null)
                pSupplyExhaustUnits.IsVisible = isSupplyRoom;

            IProperty pSupplyHeatRecuperators = getProperty("SupplyHeatRecuperators");
            if (pSupplyHeatRecuperators != null)
                pSupplyHeatRecuperators.IsVisible = isSupplyRoom;

            IProperty pSupplyGasHeatGenerators = getProperty("SupplyGasHeatGenerators");
            if (pSupplyGasHeatGenerators != null)
                pSupplyGasHeatGenerators.IsVisible = isSupplyRoom;

            IProperty pAirVelocityOption = getProperty("AirVelocityOption");
            if (pAirVelocityOption != null)
            {
                // The velocity option is hidden for user categories and ventilation rooms, and the
                // user velocity is visible only when the option itself is visible and set to
                // ByUser.
                pAirVelocityOption.IsVisible = !isCategoryByUser && !isVentilationRoom;

                IProperty pAirVelocityByUser = getProperty("AirVelocityByUser");
                if (pAirVelocityByUser != null)
                    pAirVelocityByUser.IsVisible = pAirVelocityOption.IsVisible && AirVelocityOption == AirVelocityOption.ByUser;

            }

            base.UpdatePropertiesCondition(bWithChilds);
        } // UpdatePropertiesCondition


        //2018-11-14
        private void UpdateLengthAndWidthPropertiesCondition()
        {
            //свойства
            IProperty pVisibilityL = getProperty("Length");
            // Decides whether Length and Width are worth showing: hidden for user categories and
            // ventilation rooms; shown when automatic ventilation uses a calculated velocity
            // (which needs Length); shown when SLsk is visible; otherwise shown only if some
            // enabled loading holds a gas or a liquid whose Tvsp is below 61.
            IProperty pVisibilityW = getProperty("Width");
            // Returns quietly when either property is not registered yet, since the Category
            // setter and Reset can call this method.
            if (pVisibilityL == null || pVisibilityW == null)
                return;

            // Скрываем свойство длины при прямом задании категории
            if (CategoryByUser != TRoomCategory.rcUnknown ||
                RoomFeatureExtentions.IsVentilationRoom(RoomFeature))
                pVisibilityL.IsVisible = pVisibilityW.IsVisible = false;
            else if (HaveAutomaticVentilation && AirVelocityOption == AirVelocityOption.Calculated)
                pVisibilityL.IsVisible = pVisibilityW.IsVisible = true;
            else
            {
                // Relies on SLsk visibility already computed; both the Category setter and
                // UpdatePropertiesCondition call UpdateSLskVisibility just before this method.
                IProperty pSLsk = getProperty("SLsk");
                if (pSLsk != null &&
                    pSLsk.IsVisible)
                    pVisibilityL.IsVisible = pVisibilityW.IsVisible = true;
                else
                {
                    //2018-12-19
                    //2019-02-04
                    pVisibilityL.IsVisible = pVisibilityW.IsVisible = false;
                    // Substance data may be incomplete, and reading it can throw
                    // PropertyIsNotDefinedException; the exception is swallowed and both
                    // properties stay hidden. Example: a liquid with Tvsp 45 shows them, while one
                    // with Tvsp 80 leaves them hidden unless another loading qualifies.
                    try
                    {
                        if (getChildsCast<IPlacement>()
                            .SelectMany(p => p.GetAllEnabledSingleLoadings().Keys)
                                .Where(l =>
                        {
                            if (l.Substance is CGas)
                                return true;

                            if (l.Substance is ILiquid f)
                                return (f.Tvsp < 61);

                            return false;
                        }).Any())
                            pVisibilityL.IsVisible = pVisibilityW.IsVisible = true;
                    }
                    catch (PropertyIsNotDefinedException)
                    {
                    }

                }
            }
        } // UpdateLengthAndWidthPropertiesCondition


        /// <summary>
        /// Default 6 m; UpdatePropertiesCondition keeps it no higher than Height, and both
        /// properties share HeightUpdate as their OnChange handler.
        /// </summary>
        protected double _CoverLowLevel = 6;
        public double CoverLowLevel
        {
            get
            {
                return _CoverLowLevel;
            }

            set => this.setPropertyValue("CoverLowLevel", value);
        } // CoverLowLevel

        /// <summary>
        /// Площадь помещения (м2). Значение по умолчанию - норматив СП 12.13130.2013, пункт 6.3
        /// </summary>
        protected double _Square = 800;
        /// <summary>
        /// The OnChange handler registered in initialize caps Length at the new Square and
        /// recomputes Width, so this value also drives the derived geometry and Vsv.
        /// </summary>
        public double Square
        {
            get
            {
                return _Square;
            }

            set => this.setPropertyValue("Square", value);
        } // Square
        #endregion

        #region Вентиляция
        /// <summary>
        /// Признак наличия автоматической системы пожаротушения
        /// </summary>
        public bool HaveAutomaticSystem
        {
            get
            {
                return _isHaveAutomaticSystem;
            }

            set => this.setPropertyValue("HaveAutomaticSystem", value);
        } // HaveAutomaticSystem

        /// <summary>
        /// Признак наличия автоматической системы вентиляции
        /// </summary>
        protected bool _isHaveAutomaticVentilation;
        public bool HaveAutomaticVentilation
        {
            get => _isHaveAutomaticVentilation;

            set => this.setPropertyValue("HaveAutomaticVentilation", value);
        } // HaveAutomaticVentilation

        /// <summary>
        /// OnChange handler for both HaveAutomaticVentilation and A_hour. It refreshes visibility
        /// with children, then for each child placement calls Reset on every enabled gas or liquid
        /// loading and afterwards on the placement itself; placements without such loadings are
        /// left untouched.
        /// </summary>
        private void HaveAutomaticVentilationUpdate(object obj)
        {
            UpdatePropertiesCondition(true);

            foreach (IPlacement p in getChildsCast<IPlacement>())
            {
                // The Where query is lazy and is enumerated twice, once by Any and once by the
                // foreach, which reads the same loadings both times.
                IEnumerable<ISingleSubstanceLoading> loadings = p.GetAllEnabledSingleLoadings().Keys
                    .Where(x => x is IGasLoading || x is ILiquidLoading);
                if (loadings.Any())
                {
                    foreach (ISingleSubstanceLoading sub in loadings)
                        sub.Reset();
                    //2018-11-15
                    p.Reset();
                }
            }
        } // HaveAutomaticVentilationUpdate

        /// <summary>
        /// Кратность воздухообмена при наличии аварийной вентиляции
        /// </summary>
        protected double _A_hour;
        /// <summary>
        /// Read by GetAirVelocity only when ventilation is on and the option is Calculated; its
        /// OnChange handler also resets gas and liquid loadings.
        /// </summary>
        public double A_hour
        {
            get => _A_hour;

            set => this.setPropertyValue("A_hour", value);
        } // A_hour

        /// <summary>
        /// Combo box properties store the selection as a (label, value) pair; the enum property
        /// reads back the integer part. There is no setter, so only the "AirVelocityOption"
        /// property writes it, and the default is Calculated.
        /// </summary>
        private KeyValuePair<string, int> _AirVelocityOption =
            new KeyValuePair<string, int>(AirVelocityOption.Calculated.ToLocalizedString(), (int)AirVelocityOption.Calculated);
        public AirVelocityOption AirVelocityOption
        {
            get => (AirVelocityOption) _AirVelocityOption.Value;

        } // AirVelocityOption

        /// <summary>
        /// User-given air velocity in m/s, default 0.2, limited to 0..5 by the property registered
        /// in initialize; read only when the option is ByUser.
        /// </summary>
        protected double _AirVelocityByUser = 0.2;
        public double AirVelocityByUser
        {
            get => _AirVelocityByUser;
        } // AirVelocityByUser

        /// <summary>
        /// Returns the air velocity and, if a log builder is given, writes its justification there.
        /// ByUser returns the typed value even without ventilation; otherwise no automatic
        /// ventilation gives 0; otherwise CalcHelperDLL.Room_v(A_hour, Length) is returned, and the
        /// report shows it as u = (A / 3600) · L. Example as printed: A 8 per hour and L 45 m give
        /// 8 / 3600 · 45 = 0.1 m/s.
        /// </summary>
        public double GetAirVelocity(StringBuilder log = null)
        {
            if (AirVelocityOption == AirVelocityOption.ByUser)
            {
                log?.AddParagraph(
                    $"Скорость воздушного потока в помещении ${this.StrF("AirVelocityByUser")}$.");
                return AirVelocityByUser;
            } // User

            // 2017-01-12
            if (!HaveAutomaticVentilation)
            {
                log?.AddParagraph("Скорость воздушного потока в помещении принимается равной нулю.");
                return 0;
            }

            // Reading Length here throws PropertyIsNotDefinedException when no length has been
            // entered, and the exception propagates to the caller.
            double result = CalcHelperDLL.Room_v(A_hour, Length);
            if (log != null)
            {
                // Formats with at most two decimals before converting for a LaTeX equation, so 0.1
                // prints as "0.1" and 0.125 as "0.13".
                string sResult = string.Format("{0:0.##}~\\text{{м/с}}", result).ToLatexEquationString();

                log.AddParagraph($"При наличии аварийной вентиляции скорость воздушного потока в помещении" +
                    " можно определить по формуле:");

                log.AddEquation(
                    $"u = (A / 3600) \\cdot L = ({this.Str("A_hour")} / 3600) \\cdot {this.Str("Length")}" +
                    $" = {sResult},");

                log.AddParagraph($"где $A$ -- кратность воздухообмена, ${telrara.Properties.Resources.muPerHour}$;"
                    + " $L$ -- длина помещения, м.");
            }


            return result;
        } // GetAirVelocity

        #endregion

        #region Параметры сред
        /// <summary>
        /// Температура воздуха в помещении
        /// </summary>
        protected double _T = 61;
        /// <summary>
        /// Room air temperature; the default 61 is replaced in initialize by the project's
        /// AtmosphereTemperature when a model with project settings is available. The property
        /// allows -60..100.
        /// </summary>
        public double T
        {
            get
            {
                return _T;
            }

            set => this.setPropertyValue("T", value);
        } // T

        /// <summary>
        /// OnChange handler for T; refreshes property visibility including children.
        /// </summary>
        private void TemperatureUpdate(object obj)
        {
            UpdatePropertiesCondition(true);
        } // TemperatureUpdate

        /// <summary>
        /// Recomputes the density from T on every read through CalcHelperDLL.Room_Ro and stores it
        /// in _Ro, where the hidden report property picks it up.
        /// </summary>
        public double Ro
        {
            get
            {
                _Ro = CalcHelperDLL.Room_Ro(T);
                return _Ro;
            }
        } // Ro

        /// <summary>
        /// Percentage of the room volume taken up by structures and equipment, 0..90, default 20;
        /// Vsv subtracts it from the geometric volume.
        /// </summary>
        protected double _Theta = 20;
        public double Theta
        {
            get
            {
                return _Theta;
            }

            set => this.setPropertyValue("Theta", value);
        } // Theta

        /// <summary>
        /// Free volume Vsv = Square · Height · (1 − 0.01 · Theta), recomputed on each read and
        /// cached in _Vsv. With the defaults 800 · 6 · 0.8 = 3840 m³, so the 5 % threshold used in
        /// UpdateClassPUE and AddZoneSize is 192 m³.
        /// </summary>
        public double Vsv
        {
            get
            {
                _Vsv = Square * Height * (1 - 0.01 * _Theta);
                return _Vsv;
            }
        } // Vsv
        #endregion

    
        #region Расстояния между участками

        /// <summary>
        /// список расстояний между участками
        /// Item1 - id участка 1, Item2 - id участка 2, Item3 - расстояние между участками
        /// </summary>
        private List<Tuple<string, string, double>> _PlaceDistances = new List<Tuple<string, string, double>>();

        /// <summary>
        /// список расстояний между участками
        /// Item1 - id участка 1, Item2 - id участка 2, Item3 - расстояние между участками
        /// </summary>
        public List<Tuple<string, string, double>> PlaceDistances
        {
            // Returns the live list, so callers edit the room's distances directly; the setter
            // replaces the list, and the "PlaceDistances" property is bound to the field by name.
            get => _PlaceDistances;
            set => _PlaceDistances = value;
        } // PlaceDistances

        /// <summary>
        /// проверка наличия расстояния между участками
        /// </summary>
        /// <param name="id1"></param>
        /// <param name="id2"></param>
        /// <returns></returns>
        public bool isHaveDistance(string id1, string id2)
        {
            // Pairs are unordered: (a, b) matches an entry stored as (b, a) as well.
            foreach (Tuple<string, string, double> t in _PlaceDistances)
            {
                if ((id1 == t.Item1 && id2 == t.Item2) || (id1 == t.Item2 && id2 == t.Item1)) 
                    return true;
            }

            return false;
        }

        /// <summary>
        /// задать расстояние между двумя участками
        /// </summary>
        /// <param name="id1"></param>
        /// <param name="id2"></param>
        /// <param name="distance"></param>
        public void setDistance(string id1, string id2, double distance)
        {
            // Removes the first entry for the pair in either orientation and then appends the new
            // one, so a pair set only through here is stored once. The break matters because the
            // list cannot change while foreach is still walking it. The updated entry moves to the
            // end in the order (id1, id2).
            foreach (Tuple<string, string, double> t in _PlaceDistances)
            {
                if ((id1 == t.Item1 && id2 == t.Item2) || (id1 == t.Item2 && id2 == t.Item1)) 
                {
                    _PlaceDistances.Remove(t);                    
                    break;
                }
            }
            _PlaceDistances.Add(new Tuple<string, string, double>(id1, id2, distance));
        }

        /// <summary>
        /// очистить список расстояний между участками
        /// </summary>
        public void clearDistances()
        {
            _PlaceDistances.Clear();
        }

        /// <summary>
        /// получить расстояние между участками
        /// </summary>
        /// <param name="id1">Id первого участка</param>
        /// <param name="id2">Id второго участка</param>
        public double getDistance(string id1, string id2)
        {
            // Returns 0 when no entry exists, which cannot be told apart from a stored 0;
            // isHaveDistance answers whether an entry exists.
            foreach (Tuple<string, string, double> t in _PlaceDistances)
            {
                if ((id1 == t.Item1 && id2 == t.Item2) || (id1 == t.Item2 && id2 == t.Item1)) 
                    return t.Item3;
            }

            return 0;
        } // getDistance

        /// <summary>
        /// получить все расстояния между участками
        /// </summary>
        /// <returns></returns>
        public List<Tuple<IPlacement, IPlacement, double>> getAllDistances()
        {
            // Translates stored ids into the current child placements. Entries whose ids match no
            // child are logged and skipped but stay in _PlaceDistances.
            List<Tuple<IPlacement, IPlacement, double>> list = new List<Tuple<IPlacement, IPlacement, double>>();
            var places = getChildsCast<IPlacement>();

            foreach (Tuple<string, string, double> dist in _PlaceDistances)
            {
                var place1 = places.Find(x => x.getId() == dist.Item1);
                var place2 = places.Find(x => x.getId() == dist.Item2);
                if (place1 == null || place2 == null)
                {
                    LogBus.Logger.Error("Can't find distance between " + dist.Item1 + " and " + dist.Item2);
                    continue;
                }
                list.Add(new Tuple<IPlacement, IPlacement, double>(place1, place2, dist.Item3));
            }
            return list;
        } // getAllDistances

        /// <summary>
        /// расстояние от указанного участка до ближайшего другого
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public double getDistanceFrom(string id)
        {
            // Finds the shortest positive distance from the placement to any other, with
            // Double.MaxValue meaning none is known; zero and negative entries are ignored.
            // Example: entries (p1, p2, 3), (p3, p1, 0) and (p1, p4, 7) give 3 for p1, and a
            // placement with no entries gives Double.MaxValue, which UpdateCategory turns into an
            // exception.
            double result = Double.MaxValue;
            // результат не может быть отрицательным
            foreach (Tuple<string, string, double> t in _PlaceDistances)
            {
                if (id == t.Item1 || id == t.Item2)
                {
                    if (t.Item3 > 0 && t.Item3 < result) 
                    {
                        result = t.Item3;
                    }
                }
            }

            return result;
        } // getDistanceFrom

        #endregion 

        #region Категория помещения

        /// <summary>
        /// категорирование помещения пользователем
        /// </summary>
        private KeyValuePair<string, int> _CategoryByUser = new KeyValuePair<string, int>("рассчитать", 0);
        /// <summary>
        /// The setter assigns the pair directly with a localized label, unlike the other setters
        /// here, which go through setPropertyValue.
        /// </summary>
        public TRoomCategory CategoryByUser
        {
            get => (TRoomCategory)_CategoryByUser.Value;
            set => _CategoryByUser = new KeyValuePair<string, int>(value.ToLocalizedString(), (int)value);
        } // CategoryByUser

        /// <summary>
        /// OnChange handler of the "CategoryByUser" combo. It copies the choice into Category and
        /// sets both zone classes to None for rcUnavailable and to Unknown otherwise. It passes
        /// _IsEnabled back through the IsEnabled setter so that children are enabled only for
        /// calculated categories, refreshes visibility without children and sends a change message.
        /// </summary>
        private void CategoryByUserUpdate(object obj)
        {
            this.Category = CategoryByUser;
            //2017-11-15
            ClassPUE = (Category == TRoomCategory.rcUnavailable) ? TClassPUE.cpNone : TClassPUE.cpUnknown;
            ClassFZ = (Category == TRoomCategory.rcUnavailable) ? TClassFZ.czNone : TClassFZ.czUnknown; 
            this.IsEnabled = this._IsEnabled;
            this.UpdatePropertiesCondition(false);
            MessageBus.sendMessage((int)telrara.Info.MessageCode.OBJECT_PROPERTY_CHANGED, this);
        } // CategoryByUserUpdate

        /// <summary>
        /// Способы вентиляции
        /// </summary>
        private KeyValuePair<string, int> _RoomFeature = new KeyValuePair<string, int>(RoomFeature.None.ToLocalizedString(), 0);
        /// <summary>
        /// Read-only view of the "RoomFeature" combo selection; only that property writes
        /// _RoomFeature.
        /// </summary>
        public RoomFeature RoomFeature
        {
            get => (RoomFeature)_RoomFeature.Value;
        } // RoomFeature

        protected Dictionary<string, object> _RoomsThatVentilationExtractingFrom = new Dictionary<string, object>();
        /// <summary>
        /// Cleans up on every read: entries whose value is not an IObject or has no parent are
        /// removed before the dictionary is returned. Keys are copied with ToList first so that
        /// entries can be removed during the loop. afterLoad turns stored ids into objects.
        /// </summary>
        public Dictionary<string, object> RoomsThatVentilationExtractingFrom
        {
            get
            {
                foreach (string id in _RoomsThatVentilationExtractingFrom.Keys.ToList())
                {
                    if (!(_RoomsThatVentilationExtractingFrom[id] is IObject o) || o.getParent() == null)
                        _RoomsThatVentilationExtractingFrom.Remove(id);
                }
                return _RoomsThatVentilationExtractingFrom;
            }
        } // RoomsThatVentilationExtractingFrom

        protected bool _VentEjectorsOutdoorAir = false;
        public bool VentEjectorsOutdoorAir
        {
            get => _VentEjectorsOutdoorAir;

            set => this.setPropertyValue("VentEjectorsOutdoorAir", value);
        } // VentEjectorsOutdoorAir

        protected bool _VentEjectorsFromRooms = false;
        public bool VentEjectorsFromRooms
        {
            get => _VentEjectorsFromRooms;

            set => this.setPropertyValue("VentEjectorsFromRooms", value);
        } // VentEjectorsFromRooms

        protected bool _VentLocalSuction = false;
        public bool VentLocalSuction
        {
            get => _VentLocalSuction;

            set => this.setPropertyValue("VentLocalSuction", value);
        } // VentLocalSuction

        protected bool _VentWetDustCollectors = false;
        public bool VentWetDustCollectors
        {
            get => _VentWetDustCollectors;

            set => this.setPropertyValue("VentWetDustCollectors", value);
        } // VentWetDustCollectors

        protected bool _VentServesDomesticRooms = false;
        public bool VentServesDomesticRooms
        {
            get => _VentServesDomesticRooms;

            set => this.setPropertyValue("VentServesDomesticRooms", value);
        } // VentServesDomesticRooms

        protected bool _SupplyOilUnits = false;
        public bool SupplyOilUnits
        {
            get => _SupplyOilUnits;

            set => this.setPropertyValue("SupplyOilUnits", value);
        } // SupplyOilUnits

        protected bool _SupplyRecirculation = false;
        public bool SupplyRecirculation
        {
            get => _SupplyRecirculation;

            set => this.setPropertyValue("SupplyRecirculation", value);
        } // SupplyRecirculation

        protected bool _SupplyRecirculationSafeAir = false;
        public bool SupplyRecirculationSafeAir
        {
            get => _SupplyRecirculationSafeAir;

            set => this.setPropertyValue("SupplyRecirculationSafeAir", value);
        } // SupplyRecirculationSafeAir

        protected bool _SupplyExhaustUnits = false;
        public bool SupplyExhaustUnits
        {
            get => _SupplyExhaustUnits;

            set => this.setPropertyValue("SupplyExhaustUnits", value);
        } // SupplyExhaustUnits

        protected bool _SupplyHeatRecuperators = false;
        public bool SupplyHeatRecuperators
        {
            get => _SupplyHeatRecuperators;

            set => this.setPropertyValue("SupplyHeatRecuperators", value);
        } // SupplyHeatRecuperators

        protected bool _SupplyGasHeatGenerators = false;
        public bool SupplyGasHeatGenerators
        {
            get => _SupplyGasHeatGenerators;

            set => this.setPropertyValue("SupplyGasHeatGenerators", value);
        } // SupplyGasHeatGenerators

        /// <summary>
        /// Says whether the category has to come from the served rooms. For exhaust rooms: when no
        /// flag is set (sub-item «а»), with ejectors fed from the rooms, or with local suction
        /// without wet collectors. For supply rooms: recirculation without the safe-air exception,
        /// exhaust units or heat recuperators. &amp;&amp; binds tighter than ||, so
        /// VentLocalSuction together with VentWetDustCollectors alone gives false, and
        /// VentEjectorsOutdoorAir alone gives false.
        /// </summary>
        public bool IsServedRoomsListRequired
        {
            get
            {
                switch (RoomFeature)
                {
                    case RoomFeature.Ventilation:
                        return !(VentEjectorsOutdoorAir ||
                            VentEjectorsFromRooms ||
                            VentLocalSuction ||
                            VentServesDomesticRooms) ||
                            VentEjectorsFromRooms ||
                            (VentLocalSuction && !VentWetDustCollectors);
                    case RoomFeature.SupplyVentilation:
                        return SupplyRecirculation &&
                                !SupplyRecirculationSafeAir ||
                                SupplyExhaustUnits ||
                                SupplyHeatRecuperators;
                    default:
                        return false;
                }
            } // IsServedRoomsListRequired
        } // IsServedRoomsListRequired

        /// <summary>
        /// Set when a group of hydrogen or laboratory loadings raises the class by the group-sum
        /// rule; AddZoneSize then reports the whole room as the zone. Both flags are cleared at the
        /// start of their Update method.
        /// </summary>
        private bool _isClassPUEUpgradedByGroupSum;
        private bool _isClassFZUpgradedByGroupSum;

        /// <summary>
        /// Works out the room category and writes its justification into _latexCategory, appending
        /// to what is already there. A user choice is only reported; exhaust and supply ventilation
        /// rooms get their own rules; other rooms take the highest placement category and then
        /// build tables and a conclusion. It throws ObjectIsEmptyException with no enabled
        /// placements, PlaceDistanceNotDefinedException when a distance is missing for the В4
        /// check, and rethrows placement failures after adding a note.
        /// </summary>
        public void UpdateCategory()
        {
            // Расчёт категории
            if (CategoryByUser == TRoomCategory.rcUnknown)
            {
                _latexCategory.AddSubSection("Определение категории помещения");

                // Ventilation features return right after their own rules, so neither the
                // В-category table nor the custom charts at the end are produced for them.
                if (RoomFeature == RoomFeature.Ventilation)
                {
                    // Способы вентиляции
                    CalculateCategoryOfVentilationRoom();
                    return;
                }
                else if (RoomFeature == RoomFeature.SupplyVentilation)
                {
                    CalculateCategoryOfSupplyVentilationRoom();
                    return;
                }
                else
                {
                    // Only enabled placements count, in the sorted child order, which is also the
                    // row order of the explosion pressure table.
                    List<CPlacement> list = getChildsCastSorted<CPlacement>().Where(p => p.IsEnabled).ToList();
                    if (!list.Any())
                    {
                        string msg = $"У помещения {this.Name} не заданы участки размещения нагрузки.";
                        _latexCategory.AddParagraph(msg);
                        throw new ObjectIsEmptyException(msg, this);
                    }

                    try
                    {
                        // Each placement must compute its own category first; the room then takes
                        // the largest TRoomCategory value among them, so the enum order decides
                        // which category wins.
                        list.ForEach(p => p.UpdateCategory());
                        Category = list.Max(p => p.Category);
                    }
                    catch (Exception)
                    {
                        _latexCategory.AddParagraph("Для определения категории помещения недостаточно данных.");
                        throw;
                    }

                    //2016-04-26 Условия категории В4
                    if (Category == TRoomCategory.rcV4 && list.Count > 1)
                    { 
                        isLPlacementsSmall = false;
                        foreach (CPlacement item in list)
                        {
                            double distance = getDistanceFrom(item.getId());
                            // Double.MaxValue is the getDistanceFrom sentinel for a placement with
                            // no positive distance entry.
                            if (distance == Double.MaxValue)
                            {
                                Category = TRoomCategory.rcUnknown;
                                _latexCategory.AddParagraph("Для определения категории помещения недостаточно данных.");
                                throw new PlaceDistanceNotDefinedException(item);
                            }


                            if (distance < item.Lmin)
                            {
                                Category = TRoomCategory.rcV3;
                                isLPlacementsSmall = true;
                                break;
                            }
                        }
                    }

                    // Stops with only a note when the placements gave no category, so no tables,
                    // charts or conclusion are written.
                    if (Category == TRoomCategory.rcUnknown)
                    {
                        _latexCategory.AddParagraph("Для определения категории помещения недостаточно данных.");
                        return;
                    }

                    // For Д the text rules out А, Б, В and Г in turn, then uses the gas variant of
                    // the Д paragraph if any enabled loading holds a CGas; Д and Г return before
                    // the custom charts are rendered.
                    if (Category == TRoomCategory.rcD)
                    {
                        _latexCategory.AddParagraph(Resources.roomIsNotA);
                        _latexCategory.AddParagraph(Resources.roomIsNotB);
                        _latexCategory.AddParagraph(Resources.roomIsNotV);
                        _latexCategory.AddParagraph(Resources.roomIsNotG);
                        var isGasSubstanceInRoom = list.SelectMany(p => p.GetAllEnabledSingleLoadings().Keys)
                            .Any(l => l.Substance is CGas);
                        _latexCategory.AddParagraph(isGasSubstanceInRoom ? Resources.roomIsD_Gas : Resources.roomIsD);
                        return;
                    }
                    else if (Category == TRoomCategory.rcG)
                    {
                        _latexCategory.AddParagraph(Resources.roomIsG);
                        return;
                    }
                    else if (RoomFeature == RoomFeature.None)
                    {
                        // The pressure table is written only for rooms with no special feature
                        // that contain an explosion loading; placements whose dPsum is NaN get no
                        // row, so the table can have only its header.
                        if (list.SelectMany(p => p.GetAllEnabledSingleLoadings().Keys)
                            .Any(l => l is IExplosionLoading))
                        {
                            _latexCategory.AddParagraph("Рассчитанное избыточное давление взрыва на участках:");

                            using (var table = _latexCategory.NewTable("", 0.5, 0.5))
                            {
                                table.AddRow(new List<string>() {
                                    "Участок", "Рассчитанное избыточное давление взрыва" });
                                foreach (CPlacement p in list)
                                {
                                    if (!double.IsNaN(((double)p.getProperty("dPsum").getValueAsObject())))
                                        table.AddRow(new List<string>() {
                                            p.getName().ToLatexValidString(),
                                            p.getProperty("dPsum").ToFormattedString() ?? "" });
                                } // foreach(CPlacement)

                            } // using(CLatexTable)
                        } // if(Rooms.Any)
                    } // RoomFeature == RoomFeature.None

                    //2016-12-13      
                    if (Category == TRoomCategory.rcA)
                    {
                        _latexCategory.AddParagraph(Resources.roomIsA);
                    } // Category == TRoomCategoty.rcA
                    else if (Category == TRoomCategory.rcB)
                    {
                        _latexCategory.AddParagraph(Resources.roomIsNotA);
                        _latexCategory.AddParagraph(Resources.roomIsB);
                    } // Category == TRoomCategoty.rcB
                    else
                    {
                        _latexCategory.AddParagraph("Расчётные характеристики участков:");

                        // Eight columns, each a header plus cells; every placement adds exactly
                        // one cell to each column (null where the value does not apply) so the
                        // columns stay the same length and can later be read row by row.
                        var columns = new List<Tuple<string, List<string>>>
                        {
                            new Tuple<string, List<string>>("Наименование", new List<string>()),
                            new Tuple<string, List<string>>("$g$", new List<string>()),
                            new Tuple<string, List<string>>("$Q \\geqslant 0{,}64 g_т H²$", new List<string>()),
                            new Tuple<string, List<string>>("Площадь", new List<string>()),
                            new Tuple<string, List<string>>("$q_{кр}$", new List<string>()),
                            new Tuple<string, List<string>>("$H$", new List<string>()),
                            new Tuple<string, List<string>>("$L_{пр}$", new List<string>()),
                            new Tuple<string, List<string>>("$L_{min}$", new List<string>())
                        };

                        // Placements appear with the highest specific fire load g first.
                        foreach (CPlacement place in list.OrderByDescending(l => l.gsum))
                        {
                            columns[0].Item2.Add(place.getName().ToLatexValidString());
                            columns[1].Item2.Add(place.getProperty("gsum").ToFormattedString() ?? "");

                            // Above 2200 only name and g are filled; between 180 and 2200 the Q
                            // condition is shown, with H only if it holds; at 180 or below the
                            // area is shown, and for areas up to 10 m² also q, H, the limit and
                            // the measured distance. Example: g 2500 gives a row with only name
                            // and g.
                            if (place.gsum > 2200)
                            {
                                columns[2].Item2.Add(null);
                                columns[3].Item2.Add(null);
                                columns[4].Item2.Add(null);
                                columns[5].Item2.Add(null);
                                columns[6].Item2.Add(null);
                                columns[7].Item2.Add(null);
                                continue;
                            } // if(В1)

                            // For g between 180 and 2200 the only further check is whether Q ≥
                            // 0.64·g·H² holds; H is printed only when the condition holds.
                            if (place.gsum > 180)
                            {
                                columns[2].Item2.Add(place.isQ_above_064gH ? "Да" : "Нет");
                                columns[5].Item2.Add(place.isQ_above_064gH ? place.getProperty("Hparam").ToFormattedString() : null);

                                columns[3].Item2.Add(null);
                                columns[4].Item2.Add(null);
                                columns[6].Item2.Add(null);
                                columns[7].Item2.Add(null);
                                continue;
                            } // if(В2 или В3)

                            columns[2].Item2.Add(null);
                            columns[3].Item2.Add(place.getProperty("Square").ToFormattedString() ?? "");

                            // Areas above 10 m² leave the distance columns empty, because then
                            // only the area is used in the category text.
                            if (place.Square > 10)
                            {
                                columns[4].Item2.Add(null);
                                columns[5].Item2.Add(null);
                                columns[6].Item2.Add(null);
                                columns[7].Item2.Add(null);
                            } // if(square > 10)
                            else
                            {
                                // The loading with the smallest q may be missing, or its substance
                                // may have no q defined; either way q stays NaN and the column
                                // prints "---" when the distance is known.
                                ISingleSubstanceLoading gMin = place.GetLoadingWithMinQ();
                                double q = double.NaN;
                                try
                                {
                                    if (gMin != null)
                                        q = gMin.Substance.q;
                                }
                                catch (PropertyIsNotDefinedException) { }

                                // Without a known distance all four distance-related cells stay
                                // empty for this placement, although its area is still shown.
                                double d = getDistanceFrom(place.getId());

                                if (d != Double.MaxValue)
                                {
                                    columns[4].Item2.Add(!double.IsNaN(q) ? gMin.Substance.getProperty("q").ToFormattedString() ?? "" : "---");
                                    columns[5].Item2.Add(place.getProperty("Hparam").ToFormattedString());
                                    // The L_пр column is filled from the placement's Lmin property
                                    // and the L_min column from the measured distance to the
                                    // nearest other placement.
                                    columns[6].Item2.Add(place.getProperty("Lmin").ToFormattedString());
                                    columns[7].Item2.Add(d.ToString("0.#") + " м");
                                }
                                else
                                {
                                    columns[4].Item2.Add(null);
                                    columns[5].Item2.Add(null);
                                    columns[6].Item2.Add(null);
                                    columns[7].Item2.Add(null);
                                }

                            } // else square <= 10
                        } // foreach(CPlacement)

                        // Drops columns where every cell is null. Name and g always have text
                        // (null formatting becomes ""), so at least those two remain, and the
                        // widths are equal shares: four kept columns get 0.25 each.
                        var sortedColumns = columns.Where(c => c.Item2.Any(cell => cell != null));

                        var sortedColumnsCount = sortedColumns.Count();
                        var colSizes = Enumerable.Repeat(1.0 / sortedColumnsCount, sortedColumnsCount).ToArray();
                        using (var table = _latexCategory.NewTable("", colSizes))
                        {
                            table.AddRow(sortedColumns.Select(col => col.Item1));
                            // The row count comes from the first kept column, the names, which has
                            // one cell per placement.
                            for (int i = 0; i < sortedColumns.First().Item2.Count; i++)
                            {
                                table.AddRow(sortedColumns.Select(col => col.Item2[i]));
                            } // for

                        } // using(CLatexTable)

                        // Legend lines are added only for columns that have data; each line ends
                        // with ";" except the last, which gets ".".
                        var conditionsList = new List<string>
                            {
                                "где: $g$ – удельная пожарная нагрузка на участке, определяемая по формуле (Б.2)~СП~12.13130.2009"
                            };

                        // (if) 2019-01-16
                        if (columns[2].Item2.Any(c => (c != null)))
                        {
                            conditionsList.Add("«$Q \\geqslant 0{,}64 g_т H²$» – выполняется ли условие (Б.5)~СП~12.13130.2009");
                        }  // (if) 2019-01-16

                        // (if) 2019-01-16
                        if (columns[4].Item2.Any(c => (c != null)))
                        {
                            conditionsList.Add("$q_{кр}$ – критическая плотность падающих лучистых потоков");
                            conditionsList.Add("$H$ – минимальное расстояние от поверхности пожарной нагрузки" +
                                " до нижнего пояса ферм перекрытия (покрытия)");
                            conditionsList.Add("$L_{пр}$ – предельное (допустимое) расстояние до соседнего участка");
                            conditionsList.Add("$L_{min}$ – минимальное расстояние до соседнего участка");
                        }  // (if) 2019-01-16

                        for (int i = 0; i < conditionsList.Count - 1; i++)
                            _latexCategory.AddParagraph(conditionsList[i] + ";");

                        _latexCategory.AddParagraph(conditionsList.Last() + ".");

                        // Car parking and car service rooms skip the two standard paragraphs that
                        // rule out А and Б.
                        if (RoomFeature != RoomFeature.CarParking && 
                            RoomFeature != RoomFeature.CarService)
                        {
                            _latexCategory.AddParagraph(Resources.roomIsNotA);
                            _latexCategory.AddParagraph(Resources.roomIsNotB);
                        }

                        string vyvod = "Вывод: согласно п.п. Б.1, Б.2 СП 12.13130.2009, ";
                        // The conclusion sentence depends on the category and on the highest g
                        // among the placements. Example: В3 with the highest g at 120 and a
                        // placement of 15 m² selects the sentence about areas over 10 m².
                        double maxgsum = list.Max(p => p.gsum);
                        if (Category == TRoomCategory.rcV4)
                        {
                            if (list.Count > 1)
                                vyvod += "поскольку g~≤~180~МДж/м², площадь участков не превышает 10~м²" +
                                    " и расстояния между ними не меньше предельных, помещение относится" +
                                    " к категории В4.";
                            else
                                vyvod += "поскольку g~≤~180~МДж/м² и площадь участка не превышает 10~м²," +
                                    " помещение относится к категории В4.";
                        }
                        else if (Category == TRoomCategory.rcV3)
                        {
                            if (maxgsum > 180)
                                vyvod += "поскольку 180~<~g~≤~1400~МДж/м² и не выполняется условие" +
                                    " $Q \\geqslant 0{,}64 g_т H²$, помещение относится к категории В3.";
                            else if (isAnyPlacementSquareOver10)
                                vyvod += "поскольку g~≤~180~МДж/м² и площадь участков превышает 10~м²," +
                                    " помещение относится к категории В3.";
                            else if (isLPlacementsSmall)
                                vyvod += "поскольку g~≤~180~МДж/м² и расстояния между участками меньше" +
                                    " предельных, помещение относится к категории В3.";
                        }
                        else if (Category == TRoomCategory.rcV2)
                        {
                            if (maxgsum > 1400)
                                vyvod += "поскольку 1400~<~g~≤~2200~МДж/м² и не выполняется условие" +
                                    " $Q \\geqslant 0{,}64 g_т H²$, помещение относится к категории В2.";
                            else
                                vyvod += "поскольку 180~<~g~≤~1400~МДж/м² и выполняется условие" +
                                    " $Q \\geqslant 0{,}64 g_т H²$, помещение относится к категории В2.";
                        }
                        else if (Category == TRoomCategory.rcV1)
                        {
                            if (maxgsum > 2200)
                                vyvod += "поскольку g~>~2200~МДж/м², помещение относится к категории В1.";
                            else
                                vyvod += "поскольку 1400~<~g~≤~2200~МДж/м² и выполняется условие" +
                                    " $Q \\geqslant 0{,}64 g_т H²$, помещение относится к категории В1.";
                        }
                        _latexCategory.AddParagraph(vyvod);
                
                        // The loading chart needs both a model and an available renderer; it is
                        // written to a temp file and added to the charts buffer rather than the
                        // category buffer.
                        if (_model != null && // 10.07.2017
                            ChartBus.IsAvailable)
                        {
                            string fileName = TempFilesBus.GetTempFileName();
                            ChartBus.Renderer.SaveRoomLoadingChart(this, fileName);
                            _latexCharts.AddFigure("Определение категории помещения", fileName);
                        } // if(model != null)
                    } // else (Rooms != cA or cB)

                    //2019-01-17
                    foreach (ICustomChart c in getChildsCast<ICustomChart>().Where(
                        // 2025-04-06
                        c => c.IsEnabled && ChartBus.IsAvailable))
                    {
                        string fileName = TempFilesBus.GetTempFileName();
                        var e = c.SaveToPng(fileName);
                        if (e != null)
                        {
                            throw e;
                        }
                        _latexCategory.AddFigure(c.Name.ToLatexValidString(), fileName);
                    } // foreach(ICustomChart)
                }
            }
            else if (this.CategoryByUser == TRoomCategory.rcUnavailable)
            {
                this.Category = TRoomCategory.rcUnavailable;
                _latexCategory.AddSubSection("Определение категории помещения");

                _latexCategory.AddParagraph(
                    $"Согласно п.~1.1 СП~12 помещение «{Name.ToLatexValidString()}»" +
                    $" не подлежит категорированию по взрывопожарной и пожарной опасности.");
            }
            else
            {
                _latexCategory.AddSubSection("Определение категории помещения");

                _latexCategory.AddParagraph($"Согласно п.п.~5.1,~5.2 СП~12," +
                    $" помещение «{Name.ToLatexValidString()}»" +
                    $" относится к категории {this.Category.ToLocalizedString()}.");
            }
        } // UpdateCategory

        /// <summary>
        /// Served rooms that are enabled, ordered by name; reading the property first drops entries
        /// that are no longer in the model.
        /// </summary>
        private List<IRoom> GetServedRooms()
        {
            return RoomsThatVentilationExtractingFrom.Values.Select(o => o as IRoom).
                        Where(r => r.IsEnabled).OrderBy(r => r.Name).ToList();
        }

        /// <summary>
        /// Writes a three-column table (0.4, 0.4, 0.2) of served rooms grouped by their building,
        /// with groups ordered by building name and rooms kept in the incoming order; getValue
        /// supplies the third cell, so one table serves category, ClassPUE and ClassFZ.
        /// </summary>
        private void AddServedRoomsTable(StringBuilder latex,
            List<IRoom> rooms,
            string valueHeader, 
            Func<IRoom,string> getValue)
        {
            latex.AddParagraph("Перечень обслуживаемых помещений приведён в таблице:");
            using (var table = latex.NewTable("", 0.4, 0.4, 0.2))
            {
                table.AddRow(new List<string>() { "Наименование помещения",
                            "Здание (пожарный отсек)", valueHeader });
                foreach (var buildingByRooms in rooms.GroupBy(r => r.getObject<CBuilding>()).OrderBy(x => x.Key.Name))
                {
                    foreach (IRoom r in buildingByRooms)
                    {
                        table.AddRow(new List<string>() { r.Name.ToLatexValidString(),
                            buildingByRooms.Key.Name.ToLatexValidString(), getValue.Invoke(r) });
                    }
                }

            } // using(CLatexTable)
        }

        /// <summary>
        /// Category of a room holding exhaust ventilation equipment. Each applicable flag adds a
        /// paragraph and, where the rule fixes a category, an entry in rooms (a list of candidate
        /// categories); the served rooms add their highest category when they are needed. The
        /// result is the largest candidate, or Д when there is none. Example: only
        /// VentEjectorsOutdoorAir ticked and no served rooms gives the single candidate Д.
        /// </summary>
        private void CalculateCategoryOfVentilationRoom()
        {
            var roomList = GetServedRooms();
            bool hasServedRooms = VentEjectorsOutdoorAir ||
                            VentEjectorsFromRooms ||
                            VentLocalSuction ||
                            VentServesDomesticRooms;

            _latexCategory.AddParagraph("Категория помещения для вентиляционного оборудования вытяжных" +
                " систем общеобменной вентиляции и местных отсосов определяется согласно п.~6.6 СП~7.13130.2013.");
            List<TRoomCategory> rooms = new List<TRoomCategory>();


            // With no flag set, sub-item «а» applies: the category follows the served rooms,
            // handled below because IsServedRoomsListRequired is then true.
            if (!hasServedRooms)
                _latexCategory.AddParagraph("В помещении размещается оборудование систем общеобменной" +
                    " вентиляции производственных помещений -- согласно подпункту~«а» п.~6.6" +
                    " помещение относится к категории обслуживаемых помещений.");

            if (VentEjectorsOutdoorAir)
            {
                _latexCategory.AddParagraph("В помещении размещаются вентиляторы, воздуходувки и компрессоры," +
                    " подающие наружный воздух в эжекторы, расположенные вне этого помещения, -- согласно" +
                    " подпункту~«б» п.~6.6 помещение относится к категории Д.");
                rooms.Add(TRoomCategory.rcD);
            }

            if (VentEjectorsFromRooms)
            {
                _latexCategory.AddParagraph("Воздух забирается вентиляторами, воздуходувками и компрессорами" +
                    " из обслуживаемых помещений для подачи в эжекторы -- согласно" +
                    " подпункту~«в» п.~6.6 помещение относится к категории помещений, из которых забирается воздух.");
            }

            if (VentLocalSuction && !VentWetDustCollectors)
            {
                _latexCategory.AddParagraph("В помещении размещается оборудование систем местных отсосов," +
                    " удаляющих взрывоопасные смеси от технологического оборудования, -- согласно" +
                    " подпункту~«г» п.~6.6 помещение относится к категории А или Б.");
            }

            if (VentLocalSuction && VentWetDustCollectors)
            {
                _latexCategory.AddParagraph("В помещении размещается оборудование систем местных отсосов" +
                    " взрывоопасных пылевоздушных смесей с пылеуловителями мокрой очистки, размещёнными" +
                    " перед вентиляторами, -- согласно подпункту~«г» п.~6.6 такое помещение допускается" +
                    " при обосновании относить к категории Д.");
                rooms.Add(TRoomCategory.rcD);
            }

            if (VentServesDomesticRooms)
            {
                _latexCategory.AddParagraph("В помещении размещается оборудование вытяжных систем общеобменной" +
                   " вентиляции жилых, общественных и административно-бытовых помещений -- согласно" +
                   " подпункту~«д» п.~6.6 помещение относится к категории Д.");
                rooms.Add(TRoomCategory.rcD);
            }

            // The served rooms table is written when the rules need it or whenever served rooms
            // are listed, even if the flags alone would decide.
            if (IsServedRoomsListRequired || roomList.Any())
            {
                _latexCategory.AddParagraph("Помещения для оборудования вытяжных систем, обслуживающих несколько" +
                    " помещений различных категорий по взрывопожарной и пожарной опасности, следует относить" +
                    " к более опасной категории.");

                AddServedRoomsTable(_latexCategory, roomList, 
                    "Категория помещения", r => r.Category.ToLocalizedString());

                // One served room with an unknown category stops the calculation with a note;
                // Category keeps whatever value it had, which is rcUnknown after Reset.
                if (roomList.Any(r => r.Category == TRoomCategory.rcUnknown))
                {
                    _latexCategory.AddParagraph("Для определения категории помещения недостаточно данных.");
                    return;
                }

                //2016-10-05
                //2017-06-20
                if (VentLocalSuction && !VentWetDustCollectors)
                    rooms.Add(roomList.Any(r => r.Category == TRoomCategory.rcA) ?
                        TRoomCategory.rcA : TRoomCategory.rcB);

                // An empty list becomes rcUnavailable, so no served rooms are handled like rooms
                // not subject to categorisation and give Д.
                var maxRoomcat = roomList.Select(r => r.Category).DefaultIfEmpty(TRoomCategory.rcUnavailable).Max();

                if (maxRoomcat == TRoomCategory.rcUnavailable)
                {
                    if (!VentServesDomesticRooms)
                        _latexCategory.AddParagraph("Обслуживаемые помещения не подлежат категорированию по" +
                                " взрывопожарной и пожарной опасности (жилые, общественные и административно-бытовые" +
                                " помещения) -- согласно подпункту~«д» п.~6.6 помещение для оборудования их вытяжных" +
                                " систем относится к категории Д.");
                    rooms.Add(TRoomCategory.rcD);
                }
                else rooms.Add(maxRoomcat);
            }

            else if (VentLocalSuction && !VentWetDustCollectors)
                rooms.Add(TRoomCategory.rcB);

            // No candidate at all falls back to Д.
            Category = rooms.DefaultIfEmpty(TRoomCategory.rcD).Max();

            var vyvod = "Таким образом, рассматриваемое помещение относится к категории" +
                    $" {this.Category.ToLocalizedString()}.";
            _latexCategory.AddParagraph(vyvod);
        }


        /// <summary>
        /// Category of a room holding supply ventilation equipment, by the same candidate-list
        /// scheme as the exhaust case. Oil units add В1 and gas heat generators add Г; the served
        /// rooms add their highest category only when IsServedRoomsListRequired is true. With no
        /// candidate the «е» paragraph is written and the result is Д. Example: only
        /// SupplyGasHeatGenerators ticked gives Г.
        /// </summary>
        private void CalculateCategoryOfSupplyVentilationRoom()
        {
            var roomList = GetServedRooms();
            _latexCategory.AddParagraph("Категория помещения для вентиляционного оборудования приточных систем" +
                " вентиляции определяется согласно п.~6.7 СП~7.13130.2013.");
            List<TRoomCategory> rooms = new List<TRoomCategory>();

            if (SupplyOilUnits)
            {
                _latexCategory.AddParagraph("В помещении размещены установки (фильтры и др.) с маслом вместимостью" +
                    " 75~л и более в одной из установок -- согласно подпункту~«а» п.~6.7" +
                    " помещение относится к категории В1.");
                rooms.Add(TRoomCategory.rcV1);
            }

            if (SupplyRecirculation)
            {
                if (SupplyRecirculationSafeAir)
                    _latexCategory.AddParagraph("Система работает с рециркуляцией воздуха, однако воздух" +
                        " забирается из помещений, где не выделяются горючие газы и пыль, либо для очистки" +
                        " воздуха от пыли применяются пенные или мокрые пылеуловители, -- согласно подпункту~«б»" +
                        " п.~6.7 рециркуляция в этом случае не учитывается.");
                else
                    _latexCategory.AddParagraph("Система работает с рециркуляцией воздуха из обслуживаемых" +
                       " помещений -- согласно подпункту~«б» п.~6.7 помещение относится к категории" +
                       " обслуживаемых помещений.");
            }

            if (SupplyExhaustUnits)
            {
                _latexCategory.AddParagraph("В помещении размещаются вытяжные установки -- согласно" +
                        " подпункту~«в» п.~6.7 помещение относится к категории обслуживаемых ими помещений.");
            }

            if (SupplyHeatRecuperators)
            {
                _latexCategory.AddParagraph("В помещении размещаются воздухо-воздушные теплоутилизаторы --" +
                   " согласно подпункту~«г» п.~6.7 помещение относится к категории помещений, теплота" +
                   " удаляемого воздуха из которых используется в теплоутилизаторах.");
            }

            if (SupplyGasHeatGenerators)
            {
                _latexCategory.AddParagraph("В обслуживаемых помещениях размещено теплогенерирующее" +
                    " оборудование на газовом топливе -- согласно подпункту~«д» п.~6.7" +
                    " помещение относится к категории Г.");
                rooms.Add(TRoomCategory.rcG);
            }

            // Unlike the exhaust case, listed served rooms are ignored here unless the flags
            // require them.
            if (IsServedRoomsListRequired)
            {
                _latexCategory.AddParagraph("Помещения для оборудования приточных систем с рециркуляцией," +
                       " обслуживающих несколько помещений различных категорий по взрывопожарной и пожарной" +
                       " опасности, следует относить к более опасной категории.");
                AddServedRoomsTable(_latexCategory, roomList,
                    "Категория помещения", r => r.Category.ToLocalizedString());

                if (roomList.Any(r => r.Category == TRoomCategory.rcUnknown))
                {
                    _latexCategory.AddParagraph("Для определения категории помещения недостаточно данных.");
                    return;
                }

                // An empty served list or one made only of rooms not subject to categorisation
                // contributes Д.
                var maxRoomcat = roomList.Select(r => r.Category).DefaultIfEmpty(TRoomCategory.rcUnavailable).Max();

                rooms.Add(maxRoomcat == TRoomCategory.rcUnavailable ? TRoomCategory.rcD : maxRoomcat);    
            }

            if (rooms.Count == 0)
            {
                _latexCategory.AddParagraph("Условия подпунктов~«а»--«д» п.~6.7 отсутствуют --" +
                            " согласно подпункту~«е» п.~6.7 помещение относится к категории Д.");
            }

            Category = rooms.DefaultIfEmpty(TRoomCategory.rcD).Max();

            var vyvod = "Таким образом, рассматриваемое помещение относится к категории" +
                    $" {this.Category.ToLocalizedString()}.";
            _latexCategory.AddParagraph(vyvod);
        }
        #endregion Категория помещения

        /// <summary>
        /// Setting the category also updates the text shown by the read-only CategoryToString
        /// property and recomputes SLsk and Length/Width visibility, since both depend on the
        /// category.
        /// </summary>
        public TRoomCategory Category
        {
            get => _Category;
            set
            {
                _Category = value;
                _CategoryToString = value.ToLocalizedString();

                UpdateSLskVisibility();
                UpdateLengthAndWidthPropertiesCondition();
            } // set
        } // Category

        #region ПУЭ

        #region Наивысший класс взрывоопасности

        /// <summary>
        /// Highest ClassPUE zone class in the room. User categories Д, Г and rcUnavailable give
        /// None right away; a calculated ventilation room uses its own rules; otherwise each
        /// enabled placement computes its classes, and if none of their loadings is unknown the
        /// room takes the largest. A grouped hydrogen or laboratory loading can then raise the
        /// result to В-Iа. If any loading is unknown, ClassPUE keeps its earlier value.
        /// </summary>
        public void UpdateClassPUE()
        {
            _isClassPUEUpgradedByGroupSum = false;
            if (CategoryByUser == TRoomCategory.rcD ||
                CategoryByUser == TRoomCategory.rcG)
            {
                ClassPUE = TClassPUE.cpNone;
                _latexClassPUE.AddParagraph(ClassPUE.GetDescriptionInLatex());
                return;
            }
            else if (CategoryByUser == TRoomCategory.rcUnavailable)
            {
                ClassPUE = TClassPUE.cpNone;
                _latexClassPUE.AddParagraph(ClassPUE.GetDescriptionInLatex());
                return;
            }

            if (CategoryByUser == TRoomCategory.rcUnknown && RoomFeatureExtentions.IsVentilationRoom(RoomFeature))
            {
                CalculateClassPUEOfVentilationRoom();
                return;
            }

            List<CPlacement> list = getChildsCast<CPlacement>().Where(p => p.IsEnabled).ToList();

            try
            {
                // Placements compute their classes first; a failure adds the unknown-class note
                // and is rethrown.
                list.ForEach(l => l.UpdateClassPUE());
            }
            catch (Exception)
            {
                _latexClassPUE.AddParagraph(Resources.ClassPUE_Unknown);
                throw;
            }

            Dictionary<CPlacement, Dictionary<ISingleSubstanceLoading, int>> loadingGroups =
                list.ToDictionary(x => x, x => x.GetAllEnabledSingleLoadings());
            IEnumerable<ISingleSubstanceLoading> loadings = loadingGroups.Values.SelectMany(d => d.Keys);

            if (!loadings.Any(l => l.ClassPUE == TClassPUE.cpUnknown))
            {
                // With no loadings at all the class stays cpUnknown.
                ClassPUE = loadings.Select(l => l.ClassPUE).DefaultIfEmpty(TClassPUE.cpUnknown).Max();
                foreach (var loadingGroup in loadingGroups)
                {
                    // The group rule applies per placement only when one of its loadings is a
                    // grouped explosion loading of a В-Iб hydrogen or laboratory class and the
                    // current class compares below cpV1a. The grouped cloud volume must exceed 5 %
                    // of Vsv; with the default 3840 m³ that is 192 m³, so two grouped loadings of
                    // 60 m³ with count 2 (120 m³ each, 240 m³ in total) raise it.
                    if (loadingGroup.Value.Keys.Any(l => (l.ClassPUE == TClassPUE.cpV1b_Hydrogen || l.ClassPUE == TClassPUE.cpV1b_Laboratory) &&
                        l is IExplosionLoading expl && expl.isInGroupDP)
                        && ClassPUE < TClassPUE.cpV1a)
                    {
                        if (GroupSum(loadingGroup.Value, x => x.CloudVolume) > 0.05 * Vsv)
                        {
                            ClassPUE = TClassPUE.cpV1a;
                            _isClassPUEUpgradedByGroupSum = true;
                        }
                    }
                }
            }
        } // UpdateClassPUE

        /// <summary>
        /// Served rooms set the zone class only if there are any and the room is an exhaust room or
        /// its supply flags require the served list.
        /// </summary>
        private bool IsServedRoomsListUsedForZoneClass(List<IRoom> rooms)
        {
            return rooms.Any() && (RoomFeature == RoomFeature.Ventilation || IsServedRoomsListRequired);
        }

        /// <summary>
        /// Zone class of a ventilation equipment room, which reads the Category already set by
        /// UpdateCategory. Д or Г gives П-IIа. Otherwise candidates come from large oil units (П-I)
        /// and from the highest class of the served rooms, and the result is the largest candidate.
        /// An unknown served room, or no candidate at all, adds a note and leaves ClassPUE
        /// unchanged.
        /// </summary>
        private void CalculateClassPUEOfVentilationRoom()
        {
            if (Category == TRoomCategory.rcD || Category == TRoomCategory.rcG)
            {
                ClassPUE = TClassPUE.cpP2a;
                _latexClassPUE.AddParagraph("В помещении для вентиляционного оборудования обращаются твёрдые" +
                    " горючие вещества и материалы (горючая изоляция кабелей и электродвигателей вентиляторов)," +
                    " взрывоопасные смеси не образуются -- согласно п.~7.4.4 ПУЭ класс зоны П-IIа.");
                return;
            }

            List<TClassPUE> zoneClasses = new List<TClassPUE>();

            if (RoomFeature == RoomFeature.SupplyVentilation && SupplyOilUnits)
            {
                _latexClassPUE.AddParagraph("В помещении размещены установки (фильтры и др.) с маслом вместимостью" +
                    " 75~л и более (горючая жидкость) -- согласно п.~7.4.3" +
                    " ПУЭ класс зоны П-I.");
                zoneClasses.Add(TClassPUE.cpP1);
            }

            var roomList = GetServedRooms();
            if (IsServedRoomsListUsedForZoneClass(roomList))
            {
                _latexClassPUE.AddParagraph("Класс зоны помещения для вентиляционного оборудования" +
                    " принимается по классу зоны обслуживаемых помещений.");

                AddServedRoomsTable(_latexClassPUE, roomList,
                    "Класс зоны по ПУЭ", r => r.ClassPUE.ToLocalizedString());

                if (roomList.Any(r => r.ClassPUE == TClassPUE.cpUnknown))
                {
                    _latexClassPUE.AddParagraph(Resources.ClassPUE_Unknown);
                    return;
                }

                zoneClasses.Add(roomList.Max(r => r.ClassPUE));
            }

            if (!zoneClasses.Any())
            {
                _latexClassPUE.AddParagraph(Resources.ClassPUE_Unknown);
                return;
            }

            ClassPUE = zoneClasses.Max();
            _latexClassPUE.AddParagraph("Таким образом, класс зоны рассматриваемого помещения" +
                $" -- {ClassPUE.ToLocalizedString()}.");
        }
        #endregion Наивысший класс взрывоопасности

        #region Класс взрывоопасности

        /// <summary>
        /// The setter also refreshes the text behind the read-only ClassPUEToString property.
        /// </summary>
        public TClassPUE ClassPUE
        {
            get => _ClassPUE;

            set
            {
                _ClassPUE = value;
                _ClassPUEToString = value.ToLocalizedString();
            }
        } // ClassPUE
    #endregion Класс взрывоопасности
    #endregion ПУЭ

    #region ФЗ-123

    #region Наивысший класс взрывоопасности
    /// <summary>
    /// Highest ClassFZ zone class, plus the summary of both rule sets. Short cuts and the
    /// ventilation case mirror UpdateClassPUE. For calculated categories a table lists every
    /// enabled loading with both classes and raises ClassFZ to the highest; the group rule then may
    /// raise it to 2а. Unknown loading classes end the method before the summary.
    /// </summary>
    public void UpdateClassFZ()
        {
            _isClassFZUpgradedByGroupSum = false;

            _latexClassFZ.AddSubSection("Определение наивысшего класса зоны в помещении");

            if (CategoryByUser == TRoomCategory.rcD)
            {
                ClassFZ = TClassFZ.czNone;
                _latexClassPUE.AddParagraph(ClassPUE.GetDescriptionInLatex());
                return;
            }
            else if (CategoryByUser == TRoomCategory.rcUnavailable)
            {
                ClassFZ = TClassFZ.czNone;
                _latexClassPUE.AddParagraph(ClassPUE.GetDescriptionInLatex());
                return;
            }

            if (CategoryByUser == TRoomCategory.rcUnknown && RoomFeatureExtentions.IsVentilationRoom(RoomFeature))
            {
                CalculateClassFZOfVentilationRoom();
                return;
            }

            List<CPlacement> list = getChildsCast<CPlacement>().Where(p => p.IsEnabled).ToList();

            try
            {
                list.ForEach(l => l.UpdateClassFZ());
            }
            catch (Exception)
            {
                _latexClassFZ.AddParagraph(Resources.ClassFZ_Unknown);
                throw;
            }

            Dictionary<CPlacement, Dictionary<ISingleSubstanceLoading, int>> loadingGroups =
                list.ToDictionary(x => x, x => x.GetAllEnabledSingleLoadings());

            // Any loading with an unknown ClassFZ ends the method here, before the table and the
            // summary paragraphs.
            if (loadingGroups.Values.Any(d => d.Keys.Any(x => x.ClassFZ == TClassFZ.czUnknown)))
            {
                return;
            }
            else
            {
                // ClassFZ is raised to the highest loading class only while this table is built,
                // so the table and the result come from the same loadings.
                if (CategoryByUser == TRoomCategory.rcUnknown)
                {
                    using (var table = _latexClassFZ.NewTable("", 4))
                    {
                        table.AddRow(new string[] {"Наименование", "Горючая нагрузка",
                            "Класс зоны по~ПУЭ", "Класс зоны по ФЗ-123 (СП~423)"});

                        // Sorts the placement list in place with CategoriesObjectComparer; with
                        // more than one placement each gets a spanning heading row.
                        list.Sort(CategoriesObjectComparer.GetInstance());
                        foreach (CPlacement place in list)
                        {
                            if (list.Count > 1)
                                table.AddRow(new string[] { CLatexTable.Multicolumn(4, place.Name.ToLatexValidString()) });
                            foreach (ICompositeLoadingContainer cont in place.GetAllChildsCast<ICompositeLoadingContainer>()
                                .Where(x => x.IsEnabled && x.CompositeLoading != null).OrderBy(x => x, CategoriesObjectComparer.GetInstance()))
                            {

                                // Loadings inside composite containers are listed under the
                                // container's name; the plain single loadings of the placement
                                // follow under their own names.
                                foreach (ISingleSubstanceLoading l in cont.CompositeLoading.GetAllEnabledSingleLoadings().Keys
                                        .OrderBy(x => x, CategoriesObjectComparer.GetInstance()))
                                {
                                    table.AddRow(new string[] { cont.Name.ToLatexValidString(),
                                    l.Substance.SubstanceName.ToLatexValidString(),
                                    l.ClassPUE.ToLocalizedString(), l.ClassFZ.ToLocalizedString() });
                                    // ClassFZ starts from its current value, czUnknown after
                                    // Reset, and only ever rises here.
                                    if (l.ClassFZ > ClassFZ)
                                        ClassFZ = l.ClassFZ;
                                }
                            } // foreach(ICompositeLoadingContainer)

                            foreach (ISingleSubstanceLoading l in place.getChildsCast<ISingleSubstanceLoading>().Where(x => x.IsEnabled)
                                    .OrderBy(x => x, CategoriesObjectComparer.GetInstance()))
                            {
                                table.AddRow(new string[] { l.Name.ToLatexValidString(),
                                l.Substance.SubstanceName.ToLatexValidString(), l.ClassPUE.ToLocalizedString(), l.ClassFZ.ToLocalizedString() });
                                if (l.ClassFZ > ClassFZ)
                                    ClassFZ = l.ClassFZ;
                            }
                        } // foreach(CPlacement)

                    } // using(CLatexTable)
                } // if(без группирования в помещении)

                foreach (var loadingGroup in loadingGroups)
                {
                    // Same group rule as for ClassPUE, but on the grouped dP values: their
                    // weighted sum above 5 raises a 2б hydrogen or laboratory room to 2а. Example:
                    // two grouped loadings with dP 3 and count 1 sum to 6.
                    if (loadingGroup.Value.Keys.Any(l => (l.ClassFZ == TClassFZ.cz2b_Hydrogen || l.ClassFZ == TClassFZ.cz2b_Laboratory) &&
                        l is IExplosionLoading expl && expl.isInGroupDP)
                        && ClassFZ < TClassFZ.cz2a)
                    {
                        if (GroupSum(loadingGroup.Value, expl => expl.dP) > 5)
                        {
                            ClassFZ = TClassFZ.cz2a;
                            _isClassFZUpgradedByGroupSum = true;
                        }
                    }
                }
            }
            // The summary prints both highest classes and their zone sizes into the ClassFZ
            // buffer, so ClassPUE and its group-sum flag must already come from UpdateClassPUE.
            _latexClassFZ.AddParagraph("Наивысший класс зоны по ПУЭ -- " + ClassPUE.ToLocalizedString() + ".");
            AddClassPUEZoneSize(loadingGroups);

            _latexClassFZ.AddParagraph("Наивысший класс зоны по ФЗ-123 (СП~423) -- " + ClassFZ.ToLocalizedString() + ".");
            AddClassFZZoneSize(loadingGroups);
        } // UpdateClassFZ

        // Размеры взрывоопасной зоны газов и паров ЛВЖ (гл. 7.3 ПУЭ): весь объём помещения, если объём смеси превышает 5 % Vсв, иначе 5 м от аппарата
        private void AddClassPUEZoneSize(Dictionary<CPlacement, Dictionary<ISingleSubstanceLoading, int>> loadingGroups) =>
            AddZoneSize(loadingGroups, l => l.ClassPUE == ClassPUE, ClassPUE == TClassPUE.cpV1b_Hydrogen, _isClassPUEUpgradedByGroupSum,
                new[] { TClassPUE.cpV1, TClassPUE.cpV1a, TClassPUE.cpV1b_Ammiak, TClassPUE.cpV1b_Laboratory }.Contains(ClassPUE),
                Resources.ClassPUE_Size_AllRoom, Resources.ClassPUE_Size_5m);

        /// <summary>
        /// Passes the ClassFZ side of the zone size rule: the current ClassFZ, the hydrogen class,
        /// its upgrade flag and the classes whose zone size depends on the cloud volume.
        /// </summary>
        private void AddClassFZZoneSize(Dictionary<CPlacement, Dictionary<ISingleSubstanceLoading, int>> loadingGroups) =>
            AddZoneSize(loadingGroups, l => l.ClassFZ == ClassFZ, ClassFZ == TClassFZ.cz2b_Hydrogen, _isClassFZUpgradedByGroupSum,
                new[] { TClassFZ.cz1a, TClassFZ.cz2a, TClassFZ.cz2b_Ammiak, TClassFZ.cz2b_Laboratory }.Contains(ClassFZ),
                Resources.ClassFZ_Size_AllRoom, Resources.ClassFZ_Size_5m);

        /// <summary>
        /// Adds at most one zone size paragraph: a group-sum upgrade means the whole room; a
        /// hydrogen class gets the fixed hydrogen text; a gas zone class compares the largest cloud
        /// volume of loadings in that class with 5 % of Vsv; other classes add nothing. Example
        /// with Vsv 3840: a cloud of 150 m³ gives the 5 m text and 200 m³ the whole-room text.
        /// </summary>
        private void AddZoneSize(Dictionary<CPlacement, Dictionary<ISingleSubstanceLoading, int>> loadingGroups, Func<ISingleSubstanceLoading, bool> isClassMatch,
            bool isHydrogen, bool isUpgradedByGroupSum, bool isGasZone, string textAllRoom, string text5m)
        {
            if (isUpgradedByGroupSum)
                _latexClassFZ.AddParagraph(textAllRoom);
            else if (isHydrogen)
                _latexClassFZ.AddParagraph(Resources.ClassZone_Size_Hydrogen);
            else if (isGasZone)
            {
                double cloudVolume = MaxOverClassLoadings(loadingGroups, isClassMatch, l => l.CloudVolume);
                if (!double.IsNaN(cloudVolume))
                    _latexClassFZ.AddParagraph(cloudVolume > 0.05 * Vsv ? textAllRoom : text5m);
            }
        }

        /// <summary>
        /// Largest value among explosion loadings that match the class. A grouped loading counts
        /// with its placement's group sum instead of its own value, NaN values are skipped, and NaN
        /// comes back when nothing matches. Example: grouped clouds 40 and 50 (count 1) both count
        /// as 90, and an ungrouped 70 beside them leaves 90.
        /// </summary>
        private static double MaxOverClassLoadings(
            Dictionary<CPlacement, Dictionary<ISingleSubstanceLoading,int>> loadingGroups,
            Func<ISingleSubstanceLoading, bool> isClassMatch,
            Func<IExplosionLoading, double> getValue)
        {
            double result = Double.NaN;
            foreach (var loadingGroup in loadingGroups)
            {
                double groupSum = GroupSum(loadingGroup.Value, getValue);
                foreach (IExplosionLoading l in loadingGroup.Value.Keys.OfType<IExplosionLoading>())
                {
                    if (isClassMatch(l))
                    {
                        double value = l.isInGroupDP ? groupSum : getValue(l);
                        if (!double.IsNaN(value) && (double.IsNaN(result) || value > result))
                            result = value;
                    }
                }
            }
            return result;
        } // MaxOverClassLoadings

        /// <summary>
        /// Sums, over the grouped explosion loadings of one placement, the value times the smaller
        /// of the loading's count and MaxQuantityInGroup, skipping NaN products; 0 when there are
        /// none. Example: value 10, count 5, MaxQuantityInGroup 3 adds 30.
        /// </summary>
        private static double GroupSum(Dictionary<ISingleSubstanceLoading, int> placementLoadings,
            Func<IExplosionLoading, double> getValue)
        {
            return placementLoadings
                .Keys.OfType<IExplosionLoading>()
                .Where(expl => expl.isInGroupDP)
                .Select(expl => getValue(expl) * Math.Min(placementLoadings[expl], expl.MaxQuantityInGroup))
                .Where(value => !double.IsNaN(value))
                .DefaultIfEmpty(0)
                .Sum();
        } // GroupSum

        /// <summary>
        /// ClassFZ counterpart of CalculateClassPUEOfVentilationRoom with the same steps and order;
        /// it also depends on Category having been set by UpdateCategory.
        /// </summary>
        private void CalculateClassFZOfVentilationRoom()
        {
            if (Category == TRoomCategory.rcD || Category == TRoomCategory.rcG)
            {
                ClassFZ = TClassFZ.czP2a;
                _latexClassFZ.AddParagraph("В помещении для вентиляционного оборудования обращаются твёрдые" +
                    " горючие вещества и материалы (горючая изоляция кабелей и электродвигателей вентиляторов)," +
                    " взрывоопасные смеси не образуются -- согласно ст.~18 ФЗ №~123 класс зоны П-IIа.");
                return;
            }

            List<TClassFZ> zoneClasses = new List<TClassFZ>();

            if (RoomFeature == RoomFeature.SupplyVentilation && SupplyOilUnits)
            {
                _latexClassFZ.AddParagraph("В помещении размещены установки (фильтры и др.) с маслом вместимостью" +
                    " 75~л и более (горючая жидкость) -- согласно ст.~18 ФЗ №~123" +
                    " класс зоны П-I.");
                zoneClasses.Add(TClassFZ.czP1);
            }

            var roomList = GetServedRooms();
            if (IsServedRoomsListUsedForZoneClass(roomList))
            {
                _latexClassFZ.AddParagraph("Класс зоны помещения для вентиляционного оборудования" +
                    " принимается по классу зоны обслуживаемых помещений.");

                AddServedRoomsTable(_latexClassFZ, roomList,
                    "Класс зоны по ФЗ-123 (СП~423)", r => r.ClassFZ.ToLocalizedString());

                if (roomList.Any(r => r.ClassFZ == TClassFZ.czUnknown))
                {
                    _latexClassFZ.AddParagraph(Resources.ClassFZ_Unknown);
                    return;
                }

                zoneClasses.Add(roomList.Max(r => r.ClassFZ));
            }

            if (!zoneClasses.Any())
            {
                _latexClassFZ.AddParagraph(Resources.ClassFZ_Unknown);
                return;
            }

            ClassFZ = zoneClasses.Max();
            _latexClassFZ.AddParagraph("Таким образом, класс зоны рассматриваемого помещения" +
                $" -- {ClassFZ.ToLocalizedString()}.");
        }

        /// <summary>
        /// The setter also refreshes the text behind the read-only ClassFZToString property.
        /// </summary>
        public TClassFZ ClassFZ
        {
            get => _ClassFZ;

            set
            {
                _ClassFZ = value;
                _ClassFZToString = value.ToLocalizedString();
            }
        } // ClassFZ
    #endregion Наивысший класс взрывоопасности


    #endregion ФЗ-123

    // получить изображение для документации
    public string ImageName
    {

        // Picks one image per category. An unknown category shows RoomEx.png when category text
        // was already written, i.e. a calculation ran and ended without a category, and Room.png
        // otherwise; other values, rcUnavailable among them, fall to Room.png.
        get
        {

            switch (Category)
            {       
                case TRoomCategory.rcA:
                    return "rcA.png";
                case TRoomCategory.rcB:
                    return "rcB.png";
                case TRoomCategory.rcV1:
                    return "rcV1.png";
                case TRoomCategory.rcV2:
                    return "rcV2.png";
                case TRoomCategory.rcV3:
                    return "rcV3.png";
                case TRoomCategory.rcV4:
                    return "rcV4.png";
                case TRoomCategory.rcG:
                    return "rcG.png";
                case TRoomCategory.rcD:
                    return "rcD.png";
                case TRoomCategory.rcUnknown:
                    if (_latexCategory.Length > 0)
                        return "RoomEx.png";
                    return "Room.png";
                default:
                    return "Room.png";
            }
        } // get ImageName

    }  // ImageName

    /// <summary>
    /// Prepares the room for a new calculation. The category and both classes go back to unknown
    /// only when the category is calculated, so user choices set by CategoryByUserUpdate survive.
    /// All four report buffers and the custom charts are cleared, because the Update methods
    /// append. initialize also calls it once.
    /// </summary>
    public void Reset()
    {
        if (CategoryByUser == TRoomCategory.rcUnknown)
        {
            this.Category = TRoomCategory.rcUnknown;
            this.ClassPUE = TClassPUE.cpUnknown;
            this.ClassFZ = TClassFZ.czUnknown;
        } // Аккуратно с категорией (2016-06-17)

        _latexCategory.Clear();
        _latexCharts.Clear();
        _latexClassPUE.Clear();
        _latexClassFZ.Clear();

        // 2019-01-17
        getChildsCast<ICustomChart>().ForEach((chart) => { chart.Clear(); });

        // After the category may have returned to unknown, Length and Width visibility is decided
        // again.
        UpdateLengthAndWidthPropertiesCondition();
    } // Reset

    /// <summary>
    /// 2016-04-26
    /// Для изменения свойств при добавлении/удалении объекта
    /// </summary>
    /// <param name="c"></param>
    protected override void afterAddChild(IObject c)
    {
        // Adding a placement can change the PlaceDistances visibility, which depends on the number
        // of placements.
        this.UpdatePropertiesCondition(false);

        if (IsChangeNotificationEnabled)
            // 2016-04-26
            MessageBus.sendMessage((int)telrara.Info.MessageCode.OBJECT_PROPERTY_CHANGED, this);
    } // afterAddChild

    public override void afterRemoveChild()
    {
        this.UpdatePropertiesCondition(false);

        if (IsChangeNotificationEnabled)
            // 2016-04-26
            MessageBus.sendMessage((int)telrara.Info.MessageCode.OBJECT_PROPERTY_CHANGED, this);
    } // afterRemoveChild

    /// <summary>
    /// 2016-06-24 
    /// </summary>
    public override void afterLoad()
    {
        // Stored served room entries come back from loading as ids; each is replaced by the model
        // object with that id or, failing that, with that name, and entries matching neither are
        // removed afterwards. A name match keeps the name as its key. Removals wait for the second
        // loop, since the first walks a copy of the keys.
        base.afterLoad();
        // Восстановление связей "объект-объект".
        if (_RoomsThatVentilationExtractingFrom.Count > 0)
        {
            List<string> removeList = new List<string>();
            foreach (string id in _RoomsThatVentilationExtractingFrom.Keys.ToList())
            {
                IObject obj = _model.getObjectByIdCached(id);
                if (obj != null)
                {
                    _RoomsThatVentilationExtractingFrom[id] = obj;
                }
                else
                {
                    obj = _model.getObjectByName(id); // backward compatability
                    if (obj != null)
                        _RoomsThatVentilationExtractingFrom[id] = obj;
                    else
                        removeList.Add(id);
                }
            }

            foreach (string id in removeList)
            {
                _RoomsThatVentilationExtractingFrom.Remove(id);
            }
        }
    } // afterLoad

    /// <summary>
    /// 2019_02_15
    /// Для сортировки помещений 
    /// </summary>
    private int _order = -1;
    /// <summary>
    /// -1 means no position yet; afterSetParent then assigns one past the highest Order among its
    /// siblings.
    /// </summary>
    public int Order
    {
        get
        {
            return _order;
        }

        set
        {
            _order = value;
        }
    } // Order

    /// <summary>
    /// Любой участок с площадью больше 10
    /// </summary>
    public bool isAnyPlacementSquareOver10
    {
        // Counts every IPlacement child, disabled ones included; the В3 conclusion uses it to
        // choose the sentence about areas over 10 m².
        get
        {
            return this.getChildsCast<IPlacement>().Any(p => p.Square > 10);
        } // get
    } // isAnyPlacementSquareOver10

    /// <summary>
    /// Set by the В4 distance check in UpdateCategory when a placement is closer to another than
    /// its Lmin; the В3 conclusion reads it.
    /// </summary>
    public bool isLPlacementsSmall
    {
        get;

        set;
    } // isLPlacementsSmall

    public CRoom() { }

    /// <summary>
    /// Writes the fields directly, so no OnChange handler runs and _Width stays NaN until a Square
    /// or Length change recomputes it.
    /// </summary>
    public CRoom(string name, double square, double length, double height)
    {
        this._name = name;
        this._Square = square;
        this._Length = length;
        this._Height = height;
    }

    /// <summary>
    /// Registers the editor properties, each bound to a backing field by its name string, with
    /// category keys such as "01_Geom" grouping them in the editor. Reset is called after the
    /// result and SLsk properties exist, and the final UpdatePropertiesCondition runs once all
    /// properties are registered, since getProperty gives null for names not yet added.
    /// </summary>
    public override void initialize()
    {
        base.initialize();

        // Активность
        CBoolProperty pro = new CBoolProperty("IsEnabled", this, "_IsEnabled");
        pro.IsVisible = false;
        pro.isAffectsTheResult = true;
        addProperty(pro);

        CTextProperty prop = new
        CTextProperty("Description", this, "_Description");
        prop.DisplayName = Resources.Description;
        prop.Category = "00_Identification";
        prop.WidthEditField = 200;
        addProperty(prop);

        CDoubleProperty prop2 = new CDoubleProperty("Square", this, "_Square");
        prop2.DisplayName = Resources.Square;
        prop2.Category = "01_Geom";
        prop2.Format = "0.#";
        prop2.MeasureUnit = telrara.Properties.Resources.muM2;
        prop2.MinValue = 1;
        prop2.isAffectsTheResult = true;
        // Skipped while no length is known. Otherwise the length is capped at the new square so
        // the width is never below 1: Square 30 and Length 40 become Length 30 and Width 1.
        prop2.OnChange = x =>
        {
            if (!Double.IsNaN(_Length))
            {
                if (_Length > _Square)
                    _Length = _Square;
                _Width = _Square / _Length;
            }
        };

        addProperty(prop2);

        CDoubleProperty prop6 = new CDoubleProperty("Length", this, "_Length");
        prop6.DisplayName = Resources.Length;
        prop6.Category = "01_Geom";
        prop6.Format = "0.#";
        prop6.MeasureUnit = telrara.Properties.Resources.muMeter;
        prop6.MinValue = 1;
        // The upper bound takes the square as it is when initialize runs.
        prop6.MaxValue = _Square;
        prop6.isAffectsTheResult = true;
        // Width follows the new length, e.g. Square 800 and Length 50 give 16.
        prop6.OnChange = x => _Width = _Square / _Length;
        addProperty(prop6);

        CDoubleProperty prop7 = new CDoubleProperty("Width", this, "_Width");
        prop7.DisplayName = Resources.Width;
        prop7.Category = "01_Geom";
        prop7.Format = "0.#";
        prop7.MeasureUnit = telrara.Properties.Resources.muMeter;
        prop7.IsReadOnly = true;        
        addProperty(prop7);

        CDoubleProperty prop3 = new CDoubleProperty("Height", this, "_Height");
        prop3.DisplayName = Resources.Height;
        prop3.Category = "01_Geom";
        prop3.Format = "0.#";
        prop3.MeasureUnit = telrara.Properties.Resources.muMeter;
        prop3.MinValue = 1;
        prop3.isAffectsTheResult = true;
        // Height changes run HeightUpdate, whose visibility refresh clamps CoverLowLevel to the
        // new height.
        prop3.OnChange = HeightUpdate;
        addProperty(prop3);

        CDoubleProperty prop4 = new CDoubleProperty("CoverLowLevel", this, "_CoverLowLevel");
        prop4.DisplayName = Resources.CoverLowLevel;
        prop4.ToolTip = Resources.CoverLowLevelToolTip;
        prop4.Category = "01_Geom";
        prop4.Format = "0.#";
        prop4.MeasureUnit = telrara.Properties.Resources.muMeter;
        prop4.MinValue = 1;
        prop4.isAffectsTheResult = true;
        prop4.OnChange = HeightUpdate;
        addProperty(prop4);

        CDoubleProperty prop6h = new CDoubleProperty("Theta", this, "_Theta");
        prop6h.DisplayName = "Загроможденность";
        prop6h.ToolTip = "Степень загроможденности строительными конструкциями и оборудованием";
        prop6h.ToolTipEx = TextUtils.WrapToolTip("Определяет свободный объём помещения: Vсв = Vпом·(1 − 0,01·θз)." +
            " По умолчанию 20\u00A0% (свободный объём равен 80\u00A0% геометрического объёма, СП 12.13130). " +
            "Используется также в расчёте площади легкосбрасываемых конструкций.");
        prop6h.Category = "01_Geom";
        prop6h.Format = "0.#";
        prop6h.MeasureUnit = telrara.Properties.Resources.muPercent;
        prop6h.MinValue = 0;
        prop6h.MaxValue = 90;
        prop6h.isAffectsTheResult = true;
        addProperty(prop6h);

        CDoubleProperty prop6a = new CDoubleProperty("T", this, "_T");
        prop6a.DisplayName = Resources.RoomT;
        prop6a.ToolTip = Resources.RoomTToolTip;
        prop6a.Category = "02_Calc";
        prop6a.Format = "0.#";
        prop6a.MeasureUnit = telrara.Properties.Resources.muDegree;
        prop6a.MinValue = -60;
        prop6a.MaxValue = 100;
        prop6a.isInReport = true;
        prop6a.isAffectsTheResult = true;
        prop6a.OnChange = TemperatureUpdate;
        addProperty(prop6a);

        // 2019-01-14
        IModel model = ParameterBus.getParameter<IModel>("Model", null);
        if (model != null)
        {
            var settings = model.getFirstObject<CProjectSettings>();
            if (settings != null)
            {
                this._T = settings.AtmosphereTemperature;
            }
        }

        pro = new CBoolProperty("HaveAutomaticSystem", this, "_isHaveAutomaticSystem");
        pro.DisplayName = Resources.HaveAutomaticSystem;
        pro.ToolTip = Resources.HaveAutomaticSystemToolTip;
        pro.Category = "02_Calc";
        pro.isAffectsTheResult = true;
        addProperty(pro);

        pro = new CBoolProperty("HaveAutomaticVentilation", this, "_isHaveAutomaticVentilation");
        pro.DisplayName = Resources.HaveAutomaticVentilation;
        pro.ToolTip = Resources.HaveAutomaticVentilationToolTip;
        pro.ToolTipEx = Resources.HaveAutomaticVentilationToolTipEx1 + "\n" +
            Resources.HaveAutomaticVentilationToolTipEx2 + "\n" +
            Resources.HaveAutomaticVentilationToolTipEx3 + "\n" +
            Resources.HaveAutomaticVentilationToolTipEx4 + "\n" +
            Resources.HaveAutomaticVentilationToolTipEx5;
        pro.Category = "02_Calc";
        pro.isAffectsTheResult = true;
        // Switching automatic ventilation on or off resets gas and liquid loadings through
        // HaveAutomaticVentilationUpdate.
        pro.OnChange = HaveAutomaticVentilationUpdate;
        addProperty(pro);

        CDoubleProperty prop6d = new CDoubleProperty("A_hour", this, "_A_hour");
        prop6d.DisplayName = Resources.A_hourToolTip;
        prop6d.Category = "02_Calc";
        prop6d.Format = "0.###";
        prop6d.MeasureUnit = telrara.Properties.Resources.muPerHour;
        prop6d.MinValue = 0;
        prop6d.isAffectsTheResult = true;
        // Changing the air-exchange rate resets the same loadings as switching ventilation.
        prop6d.OnChange = HaveAutomaticVentilationUpdate;
        addProperty(prop6d);

        //2016-04-29 <-скорость воздуха
        var prop6c = new CComboBoxProperty("AirVelocityOption", this, "_AirVelocityOption");
        prop6c.Category = "02_Calc";
        prop6c.DisplayName = Resources.AirVelocity;
        prop6c.Items.Add(AirVelocityOption.Calculated.ToLocalizedString(), (int)AirVelocityOption.Calculated);
        prop6c.Items.Add(AirVelocityOption.ByUser.ToLocalizedString(), (int)AirVelocityOption.ByUser);
        prop6c.isAffectsTheResult = true;
        // Changing the option refreshes visibility so that AirVelocityByUser appears only for
        // ByUser.
        prop6c.OnChange = x => this.UpdatePropertiesCondition();
        addProperty(prop6c);

        var prop6b = new CDoubleProperty("AirVelocityByUser", this, "_AirVelocityByUser");
        prop6b.DisplayName = Resources.AirVelocity;
        prop6b.Category = "02_Calc";
        prop6b.Format = "0.##";
        prop6b.MeasureUnit = telrara.Properties.Resources.muMPerS;
        prop6b.MinValue = 0;
        prop6b.MaxValue = 5;

        prop6b.isAffectsTheResult = true;
        addProperty(prop6b);

        // Combo values are TRoomCategory integers; the first item, stored as 0, stands for
        // calculating the category instead of choosing it.
        CComboBoxProperty pr11a = new CComboBoxProperty("CategoryByUser", this, "_CategoryByUser");
        pr11a.Category = "00_Identification";
        pr11a.DisplayName = Resources.SpecifyCategory;
        pr11a.WidthEditField = 200;
        pr11a.Items.Add(Resources.Calculate, 0);
        pr11a.Items.Add("А", (int)TRoomCategory.rcA);
        pr11a.Items.Add("Б", (int)TRoomCategory.rcB);
        pr11a.Items.Add("В1", (int)TRoomCategory.rcV1);
        pr11a.Items.Add("В2", (int)TRoomCategory.rcV2);
        pr11a.Items.Add("В3", (int)TRoomCategory.rcV3);
        pr11a.Items.Add("В4", (int)TRoomCategory.rcV4);
        pr11a.Items.Add("Г", (int)TRoomCategory.rcG);
        pr11a.Items.Add("Д", (int)TRoomCategory.rcD);
        pr11a.Items.Add(Resources.CategoryUnavailable, (int)TRoomCategory.rcUnavailable);

        pr11a.isAffectsTheResult = true;
        pr11a.OnChange = CategoryByUserUpdate;
        addProperty(pr11a);

        var pr11b = new CComboBoxProperty("RoomFeature", this, "_RoomFeature");
        pr11b.Category = "00_Identification";
        pr11b.DisplayName = Resources.RoomFeature;
        pr11b.WidthEditField = 200;

        pr11b.ToolTip = "Особенности определения категории помещения.";
        pr11b.ToolTipEx = RoomFeature.Ventilation.GetToolTip() + "\n" +
            RoomFeature.SupplyVentilation.GetToolTip() + "\n" +
            RoomFeature.CarService.GetToolTip() + "\n" +
            RoomFeature.CarParking.GetToolTip();

        pr11b.Items.Add(RoomFeature.None.ToLocalizedString(), (int)RoomFeature.None);
        pr11b.Items.Add(RoomFeature.Ventilation.ToLocalizedString(), (int)RoomFeature.Ventilation);
        pr11b.Items.Add(RoomFeature.SupplyVentilation.ToLocalizedString(), (int)RoomFeature.SupplyVentilation);
        pr11b.Items.Add(RoomFeature.CarService.ToLocalizedString(), (int)RoomFeature.CarService);
        pr11b.Items.Add(RoomFeature.CarParking.ToLocalizedString(), (int)RoomFeature.CarParking);
        pr11b.isAffectsTheResult = true;
        // A feature change refreshes visibility including children.
        pr11b.OnChange = x => this.UpdatePropertiesCondition(true); 

        // Only a change made by the user also re-enables descendants: custom charts stay enabled
        // only with no special feature, other deactivatable children only outside ventilation
        // rooms, and both only while the room itself is enabled.
        pr11b.OnChangedByUser = x =>
        {
            foreach (IDeactivatableObject item in this.GetAllChildsCast<IDeactivatableObject>())
            {
                ICustomChart customChart = item as ICustomChart;
                if (customChart != null)
                    customChart.IsEnabled = IsEnabled && RoomFeature == RoomFeature.None;
                else
                    item.IsEnabled = IsEnabled && !RoomFeatureExtentions.IsVentilationRoom(RoomFeature);
            }
        };
        addProperty(pr11b);


        // Multi-selection of served rooms, bound to the dictionary field and edited by the editor
        // type named in assembly-qualified form.
        var pra1 = new CComboBoxMultiProperty("RoomsThatVentilationExtractingFrom",
                    this, "_RoomsThatVentilationExtractingFrom");
        pra1.Category = "01_Geom";
        pra1.DisplayName = "Обслуживаемые помещения";
        pra1.EditorType = "categoriesBaseClasses, " +
            "categories.Controls.PropertyEditors.VentilationRoomPropertyEditor";
        addProperty(pra1);

        pro = new CBoolProperty("VentEjectorsOutdoorAir", this, "_VentEjectorsOutdoorAir");
        pro.DisplayName = "Наружный воздух в эжекторы";
        pro.ToolTip = "Вентиляторы, воздуходувки и компрессоры подают наружный воздух" +
            " в эжекторы, расположенные вне помещения";
        pro.ToolTipEx = ("П. 6.6б СП 7.13130.2013: к категории Д, если в помещении размещаются вентиляторы," +
            " воздуходувки и компрессоры, подающие наружный воздух в эжекторы, расположенные вне этого помещения.").WrapToolTip();
        pro.Category = "02_Calc";
        pro.isAffectsTheResult = true;
        addProperty(pro);

        pro = new CBoolProperty("VentEjectorsFromRooms", this, "_VentEjectorsFromRooms");
        pro.DisplayName = "Воздух из помещений в эжекторы";
        pro.ToolTip = "Воздух забирается из обслуживаемых помещений для подачи в эжекторы";
        pro.ToolTipEx = ("П. 6.6в СП 7.13130.2013: к категории помещений, из которых забирается воздух" +
            " вентиляторами, воздуходувками и компрессорами для подачи в эжекторы.").WrapToolTip();
        pro.Category = "02_Calc";
        pro.isAffectsTheResult = true;
        addProperty(pro);

        pro = new CBoolProperty("VentLocalSuction", this, "_VentLocalSuction");
        pro.DisplayName = "Местные отсосы взрывоопасных смесей";
        pro.ToolTip = "Оборудование систем местных отсосов, удаляющих взрывоопасные смеси" +
            " от технологического оборудования";
        pro.ToolTipEx = ("П. 6.6г СП 7.13130.2013: к категории А или Б, если в помещении размещается оборудование" +
            " систем местных отсосов, удаляющих взрывоопасные смеси от технологического оборудования" +
            " (А — если среди обслуживаемых помещений есть помещения категории А, иначе Б).")
            .WrapToolTip();
        pro.Category = "02_Calc";
        pro.isAffectsTheResult = true;
        // VentWetDustCollectors is visible only with local suction, so visibility is refreshed
        // when this flag changes.
        pro.OnChange = x => UpdatePropertiesCondition(); 
        addProperty(pro);

        pro = new CBoolProperty("VentWetDustCollectors", this, "_VentWetDustCollectors");
        pro.DisplayName = "Пылеуловители мокрой очистки";
        pro.ToolTip = "Пылеуловители мокрой очистки взрывоопасных пылевоздушных смесей" +
            " размещены перед вентиляторами";
        pro.ToolTipEx = ("П. 6.6г СП 7.13130.2013 (абзац второй): помещения для оборудования систем" +
            " местных отсосов взрывоопасных пылевоздушных смесей с пылеуловителями мокрой очистки," +
            " размещёнными перед вентиляторами, допускается при обосновании относить к помещениям категории Д.").WrapToolTip();
        pro.Category = "02_Calc";
        pro.isAffectsTheResult = true;
        addProperty(pro);

        pro = new CBoolProperty("VentServesDomesticRooms", this, "_VentServesDomesticRooms");
        pro.DisplayName = "Жилые, общественные, адм.-бытовые";
        pro.ToolTip = "Оборудование вытяжных систем общеобменной вентиляции" +
            " жилых, общественных и административно-бытовых помещений";
        pro.ToolTipEx = ("П. 6.6д СП 7.13130.2013: к категории Д, если в помещении размещается" +
            " оборудование вытяжных систем общеобменной вентиляции" +
            " жилых, общественных и административно-бытовых помещений.").WrapToolTip();
        pro.Category = "02_Calc";
        pro.isAffectsTheResult = true;
        addProperty(pro);

        pro = new CBoolProperty("SupplyOilUnits", this, "_SupplyOilUnits");
        pro.DisplayName = "Установки с маслом от 75 л";
        pro.ToolTip = "Установки (фильтры и др.) с маслом вместимостью 75 л и более в одной из установок";
        pro.ToolTipEx = ("П. 6.7а СП 7.13130.2013: к категории В1, если в помещении размещены установки" +
            " (фильтры и др.) с маслом вместимостью 75 л и более в одной из установок.").WrapToolTip();
        pro.Category = "02_Calc";
        pro.isAffectsTheResult = true;
        addProperty(pro);

        pro = new CBoolProperty("SupplyRecirculation", this, "_SupplyRecirculation");
        pro.DisplayName = "Рециркуляция воздуха";
        pro.ToolTip = "Система работает с рециркуляцией воздуха из обслуживаемых помещений";
        pro.ToolTipEx = ("П. 6.7б СП 7.13130.2013: к категориям В1, В2, В3, В4 или Г,"
            + " если система работает с рециркуляцией воздуха из помещений соответственно "
            + "категорий В1, В2, В3, В4 или Г, кроме случаев забора воздуха из помещений, "
            + "где не выделяются горючие газы и пыль, или применения пенных или мокрых пылеуловителей.").WrapToolTip();
        pro.Category = "02_Calc";
        pro.isAffectsTheResult = true;
        // SupplyRecirculationSafeAir depends on this flag, so visibility is refreshed when it
        // changes.
        pro.OnChange = x => UpdatePropertiesCondition();
        addProperty(pro);

        pro = new CBoolProperty("SupplyRecirculationSafeAir", this, "_SupplyRecirculationSafeAir");
        pro.DisplayName = "Воздух без горючих газов и пыли";
        pro.ToolTip = "Воздух забирается из помещений, где не выделяются горючие газы и пыль, либо для очистки" +
            " воздуха от пыли применяются пенные или мокрые пылеуловители";
        pro.ToolTipEx = ("Исключение из п. 6.7б СП 7.13130.2013: рециркуляция не учитывается при заборе" +
            " воздуха из помещений, где не выделяются горючие газы и пыль, или если для очистки воздуха" +
            " от пыли применяются пенные или мокрые пылеуловители.").WrapToolTip();
        pro.Category = "02_Calc";
        pro.isAffectsTheResult = true;
        addProperty(pro);

        pro = new CBoolProperty("SupplyExhaustUnits", this, "_SupplyExhaustUnits");
        pro.DisplayName = "Размещены вытяжные установки";
        pro.ToolTip = "В помещении размещаются вытяжные установки, обслуживающие помещения категорий В1–В4";
        pro.ToolTipEx = ("П. 6.7в СП 7.13130.2013: к категориям В1, В2, В3, В4, если в помещении для вентиляционного" +
            " оборудования размещаются вытяжные установки, обслуживающие помещения соответственно категорий В1, В2, В3, В4.").WrapToolTip();
        pro.Category = "02_Calc";
        pro.isAffectsTheResult = true;
        addProperty(pro);

        pro = new CBoolProperty("SupplyHeatRecuperators", this, "_SupplyHeatRecuperators");
        pro.DisplayName = "Теплоутилизаторы";
        pro.ToolTip = "Размещены воздухо-воздушные теплоутилизаторы, использующие теплоту удаляемого из обслуживаемых помещений воздуха";
        pro.ToolTipEx = ("П. 6.7г СП 7.13130.2013: к категории помещений, теплота удаляемого воздуха из которых " +
            "используется в воздухо-воздушных теплоутилизаторах, размещаемых в помещении для оборудования приточных систем.").WrapToolTip();
        pro.Category = "02_Calc";
        pro.isAffectsTheResult = true;
        addProperty(pro);

        pro = new CBoolProperty("SupplyGasHeatGenerators", this, "_SupplyGasHeatGenerators");
        pro.DisplayName = "Теплогенераторы на газе";
        pro.ToolTip = "В обслуживаемых помещениях размещено теплогенерирующее оборудование на газовом топливе";
        pro.ToolTipEx = ("П. 6.7д СП 7.13130.2013: к категории Г, если в обслуживаемых системами помещениях" +
            " размещено теплогенерирующее оборудование на газовом топливе.").WrapToolTip();
        pro.Category = "02_Calc";
        pro.isAffectsTheResult = true;
        addProperty(pro);

        // Hidden integer view of the category next to the readable CategoryToString property.
        CIntProperty prop8a = new CIntProperty("Category", this, "_Category");
        prop8a.IsVisible = false;
        addProperty(prop8a);

        CStringProperty prop8 = new CStringProperty("CategoryToString", this, "_CategoryToString");
        prop8.DisplayName = Resources.Category;
        prop8.IsReadOnly = true;
        prop8.Category = "10_Result";
        prop8.isInReport = true;
        addProperty(prop8);
        // The text fields start from the current values because the setters that keep them in step
        // have not run yet.
        _CategoryToString = Category.ToLocalizedString();

        CStringProperty prop51 = new CStringProperty("ClassPUEToString", this, "_ClassPUEToString");
        prop51.DisplayName = Resources.ClassPUE;
        prop51.IsReadOnly = true;
        prop51.Category = "10_Result";
        prop51.isInReport = true;
        addProperty(prop51);
        _ClassPUEToString = _ClassPUE.ToLocalizedString();

        CStringProperty prop52 = new CStringProperty("ClassFZToString", this, "_ClassFZToString");
        prop52.DisplayName = Resources.ClassFZ;
        prop52.IsReadOnly = true;
        prop52.Category = "10_Result";
        prop52.isInReport = true;
        addProperty(prop52);
        _ClassFZToString = _ClassFZ.ToLocalizedString();

        // 2016-06-02
        CBoolProperty prop53 = new CBoolProperty("IsSLskCalculated", this,
            "_IsSLskCalculated");
        prop53.IsVisible = false;
        // A change of the LSK calculation flag by the user sends a change message for the room.
        prop53.OnChangedByUser = x => MessageBus.sendMessage((int)telrara.Info.MessageCode.OBJECT_PROPERTY_CHANGED, this);
        addProperty(prop53);

        // The SLsk property is tied to the CLskCalculation additional calculation and to the
        // IsSLskCalculated flag property; it starts hidden, and UpdateSLskVisibility shows it for
        // А and Б.
        CDoublePropertyWithAdditionalCalculation<CLskCalculation> prop54 =
            new CDoublePropertyWithAdditionalCalculation<CLskCalculation>("SLsk",
                this, "_SLsk", prop53);
        prop54.DisplayName = "Требуемая площадь ЛСК";
        prop54.ToolTip = TextUtils.WrapToolTip("Требуемая площадь легкосбрасываемых конструкций для помещений категорий А и Б (СП 4.13130). " +
            "Расчет по Рекомендациям ВНИИПО 2015 «Расчет параметров легкосбрасываемых конструкций для взрывопожароопасных помещений промышленных объектов».");
        prop54.Category = "10_Result";
        prop54.Format = "0.##";
        prop54.MeasureUnit = telrara.Properties.Resources.muM2;
        prop54.MinValue = 0;
        prop54.isAffectsTheResult = true;
        prop54.IsVisible = false;
        prop54.EditorType =
    "categoriesBaseClasses, categories.Controls.PropertyEditors.LskAdditionalCalculationEditor";
        addProperty(prop54);

        // Runs before the remaining properties are registered; Reset only touches the Length and
        // Width properties, which exist by now.
        Reset();

        CListTupleProperty prop55 = new CListTupleProperty(
            "PlaceDistances", this, "_PlaceDistances");
        prop55.DisplayName = "Расстояния" + Environment.NewLine + "между" + Environment.NewLine + "участками";
        prop55.Category = "02_Calc2";
        prop55.isAffectsTheResult = true;
        addProperty(prop55);

        //2016-04-29 <-свободный объем

        CDoubleProperty prop27 = new CDoubleProperty("Vsv", this, "_Vsv");
        prop27.DisplayName = Resources.FreeVolumeOfRoom;
        prop27.isInReport = true;
        prop27.IsVisible = false;
        prop27.Format = "0.#";
        prop27.MeasureUnit = telrara.Properties.Resources.muM3;
        addProperty(prop27);

        //2016-04-29 <-плотность воздуха

        CDoubleProperty prop25 = new CDoubleProperty("Ro", this, "_Ro");
        prop25.DisplayName = Resources.AirDensity;
        prop25.isInReport = true;
        prop25.IsVisible = false;
        prop25.Format = "0.###";
        prop25.MeasureUnit = telrara.Properties.Resources.muKgPerM3;
        addProperty(prop25);

        //2016-07-08
        CIntProperty prop56 = new CIntProperty("Order", this, "_order");
        prop56.Category = "Order";
        prop56.DisplayName = "Order";
        prop56.IsVisible = false;
        addProperty(prop56);

        // Applies the visibility rules once every property exists.
        this.UpdatePropertiesCondition();
    } // initialize

    public override string getDefaultName()
    {
        return Resources.Room;
    } // getDefaultName

    public override IObject castToParent(IObject obj)
    {
        return obj.getObject<IBlock>();
    } // castToParent

    public string Description
    {
        get
        {
            return _Description;
        }

        set => this.setPropertyValue("Description", value);
    } // Description

    public bool IsEnabled
    {
        get
        {
            return _IsEnabled;
        }

        // Children are enabled only when the room is enabled, is not a ventilation room and has a
        // calculated category. Each child's change notifications are switched off while it is
        // toggled and then restored, and the room sends one message for its own IsEnabled
        // property.
        set
        {
            _IsEnabled = value;
            bool bEnableChilds = value && !RoomFeatureExtentions.IsVentilationRoom(RoomFeature)
                && CategoryByUser == TRoomCategory.rcUnknown;
            foreach (IDeactivatableObject c in getChildsCast<IDeactivatableObject>())
            {
                // 2016-12-24, Чтобы подключение загружалось только при загрузке группы
                bool bIsChangeNotificationEnabled = c.IsChangeNotificationEnabled;
                c.IsChangeNotificationEnabled = false;

                c.IsEnabled = bEnableChilds;

                c.IsChangeNotificationEnabled = bIsChangeNotificationEnabled;
            }

            // Уведомление
            if (IsChangeNotificationEnabled)
                MessageBus.sendMessage((int)telrara.Info.MessageCode.OBJECT_PROPERTY_CHANGED, this.getProperty("IsEnabled"));
        }
    } // IsEnabled

    /// <summary>
    /// A room placed under a disabled parent becomes disabled through the field, so children are
    /// not touched and no message is sent.
    /// </summary>
    public void CheckDeactivatedAfterSetParent()
    {
        if (this._parent is IDeactivatableObject o && !o.IsEnabled)
        {
            this._IsEnabled = false;
        }
    }

    /// <summary>
    /// Деактивация с блока
    /// </summary>
    public override void afterSetParent()
    {
        // Runs the base handling and the parent check before the order is set. The Max over
        // siblings includes this room with its -1, so siblings at 0, 1 and 4 give 5 and a room
        // alone under its parent gets 0.
        base.afterSetParent();
        CheckDeactivatedAfterSetParent();
        // 2019_02_15 Его нужно установить после загрузки модели
        if (_order == -1 && _parent != null)
        {
            Order = _parent.getChildsCast<IOrderedObject>().Max(x => x.Order) + 1;
        }
    } // afterSetParent

        /// <summary>
        /// Категория помещения
        /// </summary>
        private TRoomCategory _Category = new TRoomCategory();
        /// <summary>
        /// Text behind the read-only CategoryToString property, kept in step by the Category
        /// setter.
        /// </summary>
        private string _CategoryToString;

    #region ОТЧЕТ

    #region ПУЭ

    #region Класс взрывоопасности

    protected TClassPUE _ClassPUE;
    private string _ClassPUEToString;


        #endregion Класс взрывоопасности
        #endregion ПУЭ

        #region ФЗ-123

        #region Класс взрывоопасности
        /// <summary>
        /// Класс взрывоопасности согласно ФЗ №123
        /// </summary>
        protected TClassFZ _ClassFZ;
        /// <summary>
        /// Text behind the read-only ClassFZToString property, kept in step by the ClassFZ setter.
        /// </summary>
        private string _ClassFZToString;
        
            #endregion Класс взрывоопасности


        #endregion ФЗ-123

        #endregion ОТЧЕТ
        
        /// <summary>
        /// Требуемая площадь ЛСК
        /// </summary>
        private double _SLsk = Double.NaN;
        /// <summary>
        /// Требуемая площадь ЛСК
        /// </summary>
        public double SLsk
        {
            // NaN until the LSK calculation fills _SLsk; only the bound "SLsk" property writes it.
            get
            {
                return this._SLsk;
            }
        }

        /// <summary>
        /// Flag bound to the hidden "IsSLskCalculated" property; LatexCode_Lsk and
        /// UpdateSLskVisibility read it.
        /// </summary>
        protected bool _IsSLskCalculated = false;
        public bool IsSLskCalculated
        {
            get
            {
                return this._IsSLskCalculated;
            }
        }

        /// <summary>
        /// SLsk is shown for categories А and Б, and also for any category once the LSK calculation
        /// flag is set.
        /// </summary>
        private void UpdateSLskVisibility()
        {
            IProperty pSLsk = getProperty("SLsk");
            if (pSLsk != null)
                pSLsk.IsVisible = (_Category == TRoomCategory.rcA ||
                    _Category == TRoomCategory.rcB) ||
                    this._IsSLskCalculated;
        }

        /// <summary>
        /// After the base clone, distances are copied with their placement ids translated to the
        /// cloned placements.
        /// </summary>
        public override object Clone()
        {
            IObject res = base.Clone() as IObject;

            copyPlaceDistancesValues(res);

            return res;
        } // Clone

        /// <summary>
        /// Same id translation for a clone kept outside the model.
        /// </summary>
        public override IObject CloneWithoutAddingToModel()
        {
            IObject res = base.CloneWithoutAddingToModel();

            copyPlaceDistancesValues(res);

            return res;
        }

        /// <summary>
        /// Routes plain property copying through the overload that takes property names, naming
        /// PlaceDistances, because distance entries hold placement ids that
        /// copyPlaceDistancesValues translates separately.
        /// </summary>
        public override void copyPropertyValues(IObject copyObject)
        {
            copyPropertyValues(copyObject, new string[] { "PlaceDistances" });
        }
        /// <summary>
        /// Maps each original placement id to the id of the clone whose ClonePrototypeObject is
        /// that placement, then appends every distance whose two placements were both cloned to the
        /// copy's list; distances with an uncloned placement are dropped.
        /// </summary>
        private void copyPlaceDistancesValues(IObject copyObject)
        {
            copyPropertyValues(copyObject, new string[] { "PlaceDistances" });

            CRoom copyRoom = copyObject as CRoom;
            if (copyRoom != null)
            {
                var places = this.getChildsCast<CPlacement>();
                var copyPlaces = copyRoom.getChildsCast<CPlacement>();
                Dictionary<string, string> dictionaryId = new Dictionary<string, string>();
                foreach (var myPlacement in places)
                {
                    var copyPlacement = copyPlaces.Find(p => p.ClonePrototypeObject == myPlacement);
                    if (copyPlacement != null)
                        dictionaryId.Add(myPlacement.getId(), copyPlacement.getId());
                }
                foreach (var distance in this.PlaceDistances)
                {
                    string id1, id2;
                    if (dictionaryId.TryGetValue(distance.Item1, out id1) &&
                        dictionaryId.TryGetValue(distance.Item2, out id2))
                    {
                        copyRoom.PlaceDistances.Add(
                            new Tuple<string, string, double>(id1, id2, distance.Item3));
                    }
                }
            }
        } // copyPlaceDistancesValues
    }
}
