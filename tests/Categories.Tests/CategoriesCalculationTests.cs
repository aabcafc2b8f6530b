using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Threading;

using categories.BaseClasses;
using categories.Exceptions;
using categories.Model;
using categories.Objects;
using categories.Objects.AdditionalCalculation;
using categories.ProjectBuilder;
using telrara.Buses;
using telrara.Exceptions;
using telrara.Objects;
using telrara.Objects.Properties;

using Xunit;
using static Categories.Tests.TestProgram;

namespace Categories.Tests
{
    /// <summary>
    /// Расчёт категорий по СП 12.13130, ЛСК, теплоты сгорания, графика и проекта из JSON. Проект собирается как в программе: модель в ParameterBus,
    /// объекты из фабрики по имени класса, значения через свойства. Ожидаемые значения посчитаны вручную (комментарии).
    /// Общие исходные данные: помещение 10×10×5 м, Vсв = 0,8·100·5 = 400 м³, расчётная температура 61 °C.
    /// </summary>
    public class CategoriesCalculationTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so each test gets its own model, factory
        /// and substances built by the constructor.
        /// </summary>
        private readonly CCategoriesModel _model = new CCategoriesModel();
        private readonly CObjectFactory _factory = new CObjectFactory();
        private readonly IObject _methane, _liquid, _flour, _wood;

        public CategoriesCalculationTests()
        {
            // The model goes into ParameterBus before any object is created; objects made by add
            // later show up in _model.getObjectsCast, which the whole-model test relies on.
            ParameterBus.setParameter("Model", _model);
            _factory.initialize();
            add(null, "CProjectSettings");
            IObject substances = add(null, "CSubstanceManager");
            // Loadings and installations reference these substance objects themselves through
            // SubstanceName, not their names.
            _methane = add(substances, "CSingleGas", "SubstanceName", "Метан", "H", 50.0, "Mmolar", 16.04, "Clow", 5.28, "Pmax", 706.0, "beta", 2.0);
            _liquid = add(substances, "CSingleLiquid", "SubstanceName", "Жидкость", "H", 43.0, "Mmolar", 100.0, "Clow", 1.0, "Tvsp", 40.0,
                "Tkip", 150.0, "Ro_liquid", 800.0, "A", 6.0, "B", 1000.0, "Ca", 200.0, "Pmax", 900.0, "beta", 10.0,
                "SpecificSquareInRoom", 1.0, "SpecificSquareRoomOut", 0.1);
            _flour = add(substances, "CDust", "SubstanceName", "Мука", "H", 16.0, "nkpv", 20.0);
            _wood = add(substances, "CSolid", "SubstanceName", "Древесина", "H", 20.0, "q", 12.0, "psi", 0.015);
        }

        /// <summary>
        /// values are name/value pairs set in order; an odd count throws when reading values[i +
        /// 1]. A rejected value fails the test with the class and property name as the message.
        /// </summary>
        private IObject add(IObject parent, string className, params object[] values)
        {
            IObject obj = _factory.createObject(className);
            obj.setParent(parent);
            for (int i = 0; i < values.Length; i += 2)
                Assert.True(obj.setPropertyValue((string)values[i], values[i + 1]), className + "." + values[i]);
            return obj;
        }

        /// <summary>
        /// The defaults come first, so extra pairs such as "Length" override them; Square 100 with
        /// Length 10 gives a 10 m width. Without a building a new CBuilding is created for each
        /// room.
        /// </summary>
        private CRoom room(IObject building = null, double square = 100, params object[] values) =>
            (CRoom)add(building ?? add(null, "CBuilding"), "CRoom", new object[] { "Square", square, "Length", 10.0, "Height", 5.0 }.Concat(values).ToArray());

        /// <summary>
        /// Height 1 gives H = 5 − 1 = 4 m in the В1–В3 criteria.
        /// </summary>
        private IObject placement(CRoom room, double square = 10) => add(room, "CPlacement", "Square", square, "Height", 1.0);

        /// <summary>
        /// Any other kind is parsed as the wood mass in kg, so a non-numeric kind throws
        /// FormatException.
        /// </summary>
        private IObject loading(IObject placement, string kind) => kind switch
        {
            "gas" => add(placement, "CGasLoading", "SubstanceName", _methane, "V", 1.0, "P", 1000.0, "T_by_room", false, "t", 20.0),
            "gasSmall" => add(placement, "CGasLoading", "SubstanceName", _methane, "V", 0.1, "P", 1000.0, "T_by_room", false, "t", 20.0,
                "ExplosionMixtureCondition", 1),
            "liquid" => add(placement, "CLiquidLoading", "SubstanceName", _liquid, "V", 0.1, "FullVolume", 0.1, "T_by_room", false, "t", 50.0),
            "dust" => add(placement, "CDustLoading", "SubstanceName", _flour),
            "hot" => add(placement, "CNonburnableLoading", "IsHot", true),
            "cold" => add(placement, "CNonburnableLoading", "IsHot", false),
            _ => add(placement, "CSolidLoading", "SubstanceName", _wood, "m", double.Parse(kind))
        };

        /// <summary>
        /// Category first, then the PUE and FZ zone classes that the cases assert together with it.
        /// </summary>
        private static void calculate(IRoom room)
        {
            room.UpdateCategory();
            room.UpdateClassPUE();
            room.UpdateClassFZ();
        }

        // gas: m = 0,01·P·V·ρг(20) = 0,01·1000·1·16,04/(22,413·1,0734) = 6,667 кг (А.6); ρг(61) = 0,5848 кг/м³; Cст = 100/(1 + 4,84·2) = 9,363 %;
        //      ΔP = (706 − 101)·6,667·0,5/(400·0,5848)·100/9,363/3 = 30,7 кПа > 5 (А.1) -> А
        // liquid: Pн = 10^(6 − 1000/(50 + 200)) = 100 кПа; W = 10⁻⁶·1·√100·100 = 10⁻³ кг/(с·м²) (А.13, η = 1 при u = 0);
        //      Fи = 100 л·1 м²/л = 100 м²; T = 80/(100·10⁻³) = 800 с < 3600 -> m = 80 кг; ρп(61) = 3,6456; Cст = 100/(1 + 4,84·10) = 2,0243;
        //      Z = 0,3 (t ≥ tвсп); ΔP = 799·80·0,3/(400·3,6456)·100/2,0243/3 = 216,5 кПа > 5, tвсп = 40 > 28 °C -> Б
        // dust: mав = 5·1 = 5 кг; mвз = 0,9·(25·1/0,9) = 25 кг (А.18–А.22, значения по умолчанию) -> m = 30 кг; Z = 0,5; ρв(61) = 1,0572;
        //      ΔP = 30·16·10⁶·101·0,5/(400·1,0572·1010·334·3) = 56,6 кПа > 5 -> Б
        // твёрдые, S = 10 м², H = 5 − 1 = 4 м, Q = 20·m, g = Q/10 (Б.2, Б.3):
        //      1200 кг: g = 2400 > 2200 -> В1; 900 кг: g = 1800, Q = 18000 < 0,64·2200·4² = 22528 -> В2;
        //      500 кг: g = 1000, Q = 10000 < 0,64·1400·4² = 14336 -> В3; 50 кг: g = 100 ≤ 180, S ≤ 10 м² -> В4
        // негорючие: горячие -> Г, холодные -> Д
        [Theory]
        [InlineData("gas", TRoomCategory.rcA, 30.70, TClassPUE.cpV1, TClassFZ.cz1a)]
        [InlineData("liquid", TRoomCategory.rcB, 216.5, TClassPUE.cpV1, TClassFZ.cz1a)]
        [InlineData("dust", TRoomCategory.rcB, 56.64, TClassPUE.cpV2, TClassFZ.cz21)]
        [InlineData("1200", TRoomCategory.rcV1, 2400, TClassPUE.cpP2a, TClassFZ.czP2a)]
        [InlineData("900", TRoomCategory.rcV2, 1800, TClassPUE.cpP2a, TClassFZ.czP2a)]
        [InlineData("500", TRoomCategory.rcV3, 1000, TClassPUE.cpP2a, TClassFZ.czP2a)]
        [InlineData("50", TRoomCategory.rcV4, 100, TClassPUE.cpP2a, TClassFZ.czP2a)]
        [InlineData("hot", TRoomCategory.rcG, 0, TClassPUE.cpNone, TClassFZ.czNone)]
        [InlineData("cold", TRoomCategory.rcD, 0, TClassPUE.cpNone, TClassFZ.czNone)]
        public void RoomCategoryAndZoneClassesFollowTheLoading(string kind, TRoomCategory category, double dPorG, TClassPUE classPUE, TClassFZ classFZ)
        {
            CRoom r = room();
            IObject p = placement(r);
            IObject l = loading(p, kind);

            calculate(r);

            Assert.Equal(category, r.Category);
            // Explosive loadings are checked by ΔP, all others by the placement's specific fire
            // load g; for Г and Д g is expected to be 0.
            double value = l is IExplosionLoading e ? e.dP : ((IPlacement)p).gsum;
            // The tolerance is 0,1 % of the expected value, so an expected 0 must match exactly.
            Assert.Equal(dPorG, value, dPorG * 0.001);
            Assert.Equal(classPUE, r.ClassPUE);
            Assert.Equal(classFZ, r.ClassFZ);
        }

        // Взрывоопасная зона (гл. 7.3 ПУЭ): объём смеси Vвос = m·Z/ρг(61)·100/Cнкпр.
        // 6,667 кг: Vвос = 6,667·0,5/0,5848·100/5,28 = 108 м³ > 0,05·400 = 20 м³ -> весь объём помещения.
        // 0,667 кг (аппарат 0,1 м³, смесь только при аварии): Vвос = 10,8 м³ ≤ 20 м³ -> зона 5 м от аппарата, класс В-Iа / 2а.
        [Fact]
        public void ZoneSizeFollowsTheCloudVolume()
        {
            CRoom large = room(), small = room();
            loading(placement(large), "gas");
            loading(placement(small), "gasSmall");

            calculate(large);
            calculate(small);

            Assert.Contains(categories.Properties.Resources.ClassPUE_Size_AllRoom, large.LatexCode_ClassFZ);
            Assert.Contains(categories.Properties.Resources.ClassFZ_Size_AllRoom, large.LatexCode_ClassFZ);
            Assert.Equal(TClassPUE.cpV1a, small.ClassPUE);
            Assert.Equal(TClassFZ.cz2a, small.ClassFZ);
            Assert.Contains(categories.Properties.Resources.ClassPUE_Size_5m, small.LatexCode_ClassFZ);
            Assert.Contains(categories.Properties.Resources.ClassFZ_Size_5m, small.LatexCode_ClassFZ);
        }

        // Условие (Б.5) через CalcHelper.dll: g = 20·900/10 = 1800 (1400 < g ≤ 2200), Q = 18000 МДж.
        // H = 5 − 1 = 4 м: 0,64·2200·16 = 22528 > Q -> В2; H = 5 − 2,5 = 2,5 м: 0,64·2200·6,25 = 8800 ≤ Q -> В1.
        [Fact]
        public void PlacementCategoryUsesTheNativeCalcHelper()
        {
            CRoom low = room(), high = room();
            loading(placement(low), "900");
            // Height 2,5 instead of 1 lowers H to 2,5 m with the same load, which alone moves the
            // placement from В2 to В1.
            IObject p = add(high, "CPlacement", "Square", 10.0, "Height", 2.5);
            loading(p, "900");

            low.UpdateCategory();
            high.UpdateCategory();

            // Qsum is read by property name and unboxed as a double.
            Assert.Equal(18000, (double)p.getProperty("Qsum").getValueAsObject(), 6);
            Assert.Equal(1800, ((IPlacement)p).gsum, 6);
            Assert.Equal(TRoomCategory.rcV2, low.Category);
            Assert.Equal(TRoomCategory.rcV1, high.Category);
        }

        // Два участка В4 (g = 20·40/10 = 80 и 20·30/10 = 60): qкр = 12 кВт/м² -> lпр = 8 − 2·0,4 = 7,2 м (табл. Б.2),
        // при H = 4 < 11 м lпр = 7,2 + 11 − 4 = 14,2 м. Расстояние 1 м < 14,2 -> В3; 20 м -> В4; не задано -> исключение.
        [Fact]
        public void DistanceBetweenPlacementsDecidesV4()
        {
            CRoom r = room();
            IObject p1 = placement(r, 5), p2 = placement(r, 5);
            loading(p1, "40");
            loading(p2, "30");

            // Two В4 placements with no distance between them stop the calculation; the exception
            // points to the first placement.
            var e = Assert.Throws<PlaceDistanceNotDefinedException>(() => r.UpdateCategory());
            Assert.Same(p1, e.SourceObject);

            // Distances are set by object id; the second call with 20 m replaces the 1 m value.
            r.setDistance(p1.getId(), p2.getId(), 1);
            r.UpdateCategory();
            Assert.Equal(TRoomCategory.rcV3, r.Category);
            // Lmin holds the limiting distance of 14,2 m that the 1 m distance was compared with.
            Assert.Equal(14.2, (double)p1.getProperty("Lmin").getValueAsObject(), 6);

            r.setDistance(p1.getId(), p2.getId(), 20);
            r.UpdateCategory();
            Assert.Equal(TRoomCategory.rcV4, r.Category);
        }

        [Fact]
        public void MissingDataStopsTheCalculation()
        {
            CRoom empty = room();
            // A room without placements and a placement without loadings both count as empty.
            Assert.Throws<ObjectIsEmptyException>(() => empty.UpdateCategory());

            CRoom noLoading = room();
            placement(noLoading);
            Assert.Throws<ObjectIsEmptyException>(() => noLoading.UpdateCategory());

            CRoom noHeight = room();
            // Only Square is set, so the missing Height is reported by property name.
            loading(add(noHeight, "CPlacement", "Square", 10.0), "500");
            var e = Assert.Throws<PropertyIsNotDefinedException>(() => noHeight.UpdateCategory());
            Assert.Equal("Height", e.Property.Name);
        }

        // 4107: UpdateCalculationExecutor.execute открывает окно прогресса, MessageBox и ExceptionsDialog (WPF); здесь - то, что он
        // выполняет под прогрессом, в том же порядке: ClearUsedPropertiesFlag, включённые здания, затем наружные установки.
        // Здание 1: помещения А (ΔP = 30,7 кПа) и В3 (g = 1000) по 100 м² из 1000 м²: А 10 % > 5 % без АУПТ -> А.
        // Здание 2: два участка В4 без расстояния -> ошибка в списке, категория здания не определяется. Газовая установка -> АН.
        [Fact]
        public void UpdateCalculationCoversTheWholeModel()
        {
            IObject first = add(null, "CBuilding", "Square", 1000.0), second = add(null, "CBuilding", "Square", 1000.0);
            CRoom a = room(first), v3 = room(first), v4 = room(second);
            loading(placement(a), "gas");
            loading(placement(v3), "500");
            loading(placement(v4, 5), "40");
            loading(placement(v4, 5), "30");
            var outdoor = (IOutdoorInstallation)add(null, "COutdoorInstallationGas", "SubstanceName", _methane, "V", 10.0, "P", 1000.0, "T_by_atm", false, "t", 20.0);
            var exceptions = new List<Exception>();

            // Cleared before the building loop, in the same order as UpdateCalculationExecutor.
            _model.getFirstObject<ISubstanceManager>().ClearUsedPropertiesFlag();
            foreach (IBuilding building in _model.getObjectsCast<IBuilding>().Where(b => b.IsEnabled))
                building.UpdateCategory(exceptions, CancellationToken.None);
            foreach (IOutdoorInstallation installation in _model.getObjectsCast<IOutdoorInstallation>().Where(o => o.IsEnabled))
            {
                installation.UpdateCategory();
                installation.UpdateClassPUE();
            }

            Assert.Equal(TBuildingCategory.bcA, ((IBuilding)first).Category);
            Assert.Equal(TRoomCategory.rcV3, v3.Category);
            Assert.Equal(TClassFZ.cz1a, a.ClassFZ);
            // Exactly one error: the missing distance in the second building.
            Assert.IsType<PlaceDistanceNotDefinedException>(Assert.Single(exceptions));
            Assert.Equal(TBuildingCategory.bcUnknown, ((IBuilding)second).Category);
            Assert.Equal(TOutdoorCategory.ocA, outdoor.Category);
            Assert.Equal(TClassPUE.cpV1g, outdoor.ClassPUE);
        }

        // Здание 1000 м² (категории помещений заданы пользователем, п. 5.2–5.7):
        // А 100 м² (10 % > 5 %) без АУПТ -> А; то же с АУПТ (≤ 25 %, ≤ 1000 м²) -> не А, не Б, не В (≤ 25 %, ≤ 3500 м²), не Г -> Д;
        // А 300 м² с АУПТ (30 % > 25 %) -> А; В1 150 м² (15 % > 10 %, нет А и Б) -> В; В1 80 м² (8 % ≤ 10 %) без АУПТ, но 8 % > 5 % -> Г;
        // В4 900 м² не учитывается -> Д
        [Theory]
        [InlineData(TRoomCategory.rcA, 100, false, TBuildingCategory.bcA)]
        [InlineData(TRoomCategory.rcA, 100, true, TBuildingCategory.bcD)]
        [InlineData(TRoomCategory.rcA, 300, true, TBuildingCategory.bcA)]
        [InlineData(TRoomCategory.rcV1, 150, false, TBuildingCategory.bcV)]
        [InlineData(TRoomCategory.rcV1, 80, false, TBuildingCategory.bcG)]
        [InlineData(TRoomCategory.rcV4, 900, false, TBuildingCategory.bcD)]
        public void BuildingCategoryFollowsTheAreaRules(TRoomCategory roomCategory, double roomSquare, bool automaticSystem, TBuildingCategory expected)
        {
            IObject building = add(null, "CBuilding", "Square", 1000.0);
            // Only the user-set room category is given and no placements are added, so the
            // building result depends on the area share and the automatic system alone.
            room(building, roomSquare, "CategoryByUser", roomCategory, "HaveAutomaticSystem", automaticSystem);
            var exceptions = new List<Exception>();

            ((IBuilding)building).UpdateCategory(exceptions, CancellationToken.None);

            Assert.Equal(expected, ((IBuilding)building).Category);
        }

        // АН/БН/ВН/ГН по п. 7 и прил. В СП 12.13130, r = 30 м, Tатм = 61 °C:
        // газ: m = 0,01·1000·10·0,6667 = 66,67 кг; mпр = 50·66,67·0,1/4,52 = 73,75 кг (В.21);
        //      ΔP = 101·(0,8·73,75^0,33/30 + 3·73,75^0,66/900 + 5·73,75/27000) = 18,27 кПа > 5 (В.22) -> АН
        // СУГ: газовая фаза 0,01·1700·(1 − 0,8)·50·ρ(−42 °C) = 170·44,1/(22,413·0,8459) = 395,4 кг уже даёт ΔP = 44,6 кПа > 5 -> АН
        // СУГ при 20 °C, перегрев 62 °C (В.9): Lисп = 19000/44,1·1000 = 430 839 Дж/кг; mпер = min(0,8·20000; 2·2650·62·20000/430 839) = 15 254 кг
        // жидкость: Fи = min(1000 л·0,1; 100) = 100 м², W = 10⁻³, T = 3600 с -> mп = 360 кг; mпр = 43·360·0,1/4,52 = 342,5 кг;
        //      ΔP = 40,74 кПа > 5, tвсп = 40 > 28 °C -> БН
        // пыль: m = 50·1 + 0,9·5 = 54,5 кг; mпр = 54,5·0,1·16/4,52 = 19,29 кг; ΔP = 9,888 кПа > 5 -> БН
        // твёрдые, F = 400 м²: d = 22,57 м; H = 42·d·(0,015/(1,0572·√(9,81·d)))^0,61 = 13,62 м; S = 2,659, h = 1,207;
        //      Fv = 0,12596, Fh = 0,03807, Fq = 0,13158 (В.27–В.29); τ = exp(−0,0007·(30 − 11,28)) = 0,98698;
        //      q = 40·0,13158·0,98698 = 5,195 кВт/м² > 4 -> ВН
        // негорючие в горячем состоянии -> ГН
        [Theory]
        [InlineData("COutdoorInstallationGas", TOutdoorCategory.ocA, "dP", 18.267)]
        [InlineData("COutdoorInstallationLiquefiedGas", TOutdoorCategory.ocA, "mgas", 395.45)]
        [InlineData("COutdoorInstallationLiquefiedGas", TOutdoorCategory.ocA, "m_vapor_Tkip", 15254)]
        [InlineData("COutdoorInstallationLiquid", TOutdoorCategory.ocB, "dP", 40.74)]
        [InlineData("COutdoorInstallationDust", TOutdoorCategory.ocB, "dP", 9.888)]
        [InlineData("COutdoorInstallationSolid", TOutdoorCategory.ocV, "QBurning", 5.195)]
        [InlineData("CNonburnableOutdoor", TOutdoorCategory.ocG, null, 0)]
        public void OutdoorInstallationCategory(string className, TOutdoorCategory expected, string valueName, double value)
        {
            // Propane is added to the same substance manager as methane, for this test only.
            IObject propane = add(_methane.getParent(), "CSingleGas", "SubstanceName", "Пропан", "H", 46.0, "Mmolar", 44.1, "Clow", 2.3,
                "Pmax", 843.0, "beta", 5.0, "SUG_Tkip", -42.0, "SUG_Ro_liquid", 500.0, "SUG_L_Jpermol", 19000.0, "SUG_SpecificSquareRoomOut", 0.15);
            var installation = (IOutdoorInstallation)(className switch
            {
                "COutdoorInstallationGas" => add(null, className, "SubstanceName", _methane, "V", 10.0, "P", 1000.0, "T_by_atm", false, "t", 20.0),
                "COutdoorInstallationLiquefiedGas" => add(null, className, "SubstanceName", propane, "t", valueName == "mgas" ? -42.0 : 20.0),
                "COutdoorInstallationLiquid" => add(null, className, "SubstanceName", _liquid, "V", 1.0, "T_by_atm", false, "t", 50.0),
                "COutdoorInstallationDust" => add(null, className, "SubstanceName", _flour, "Mdust", 50.0),
                "COutdoorInstallationSolid" => add(null, className, "SubstanceName", _wood, "Ffire", 400.0),
                _ => add(null, className, "IsHot", true)
            });

            installation.UpdateCategory();
            installation.UpdateClassPUE();

            Assert.Equal(expected, installation.Category);
            // For the nonburnable case only the category is checked.
            if (valueName != null)
                Assert.Equal(value, (double)installation.getProperty(valueName).getValueAsObject(), value * 0.001);
        }

        // ЛСК для помещения категории А (Рекомендации ВНИИПО 2015), метан по прил. 2: Uнmax = 0,28; Cнкпр/Cmax = 31,7/63,5 г/м³;
        // εр = 5/7,6; εс = 6/9,1; ρ = 1,15/1,13. m = 6,667 кг, Z = 0,5, Vпом = 500 м³, Vсв = 400 м³, θ = 20 %, ΔPдоп = 5 кПа.
        // Uнр = 0,154; εс = 7,55; μv = 2000·6,667·0,5/(400·95,2) = 0,1751 ≥ μ2 = 1,3/7,55 = 0,1722 -> βμ = 1;
        // Vпл = 0,5·0,1751·500·12,6 = 551,5 ≥ Vпом -> V = 500; α = 0,4·7,778 + 0,6·4,889 = 6,044 (табл. α по θ = 15 — граница, V = 500);
        // Kф = 0,5·(100 + 25)/500^(2/3) = 0,9921; μv* = 0,3502; ρ0 = 0,5367·0,3502·2,28/1,2239 + 0,6498·1,294/1,2239 = 1,0372;
        // Sотк = 0,105·0,154·6,044·6,55·1·0,9921·400^(2/3)·√1,0372/√5 = 15,70 м²;
        // остекление 1×1,2 м, 4 мм: Sст = 1,012·1,212 = 1,2265 -> KSh = 0,472; λ = 0,835 -> Kλ = 1,0275; ΔP* = 5/(0,472·1,0275) = 10,31 кПа
        // -> Kвскр = 0,534 + 0,125·0,309 = 0,5726; Sлск = 15,70/0,5726 = 27,43 м²
        // Ацетон (данные базы веществ), 200 л, разлив на участке 40 м², 25 °C; помещение 30×12×6 м: Vпом = 2160 м³, Vсв = 1728 м³.
        // Расчёт категории: во взрыве пары m = m_for_Z = 33,53 кг (не 158 кг разлитой жидкости), Z = 0,3 по табл. А.1 (способ расчёта Z – по таблице).
        // Ацетон по прил. 2: Uнmax = 0,44; Cнкпр/Cmax = 59/121 г/м³; εр = 5,3/8,1; εс = 6,4/9,7; ρ = 1,22/1,24.
        // Uнр = 0,242; εс = 8,05; μv = 2000·33,53·0,3/(1728·180) = 0,0647; μ1 = 0,0071 < μv < μ2 = 0,1615 -> βμ = 0,373;
        // Vпл = 0,5·0,0647·2160·13,4 = 936,1 < Vпом -> α = 0,4·9,72 + 0,6·5,86 = 7,40; Kф = 0,5·(144 + 36)/2160^(2/3) = 0,539,
        // по μv между 1 и 0,539: Kф = 0,833; μv* = 0,216; ρ0 = 1,190; Sотк = 0,105·0,242·7,40·7,05·0,373·0,833·1728^(2/3)·√1,190/√5 = 28,96 м²;
        // то же остекление: Sлск = 28,96/0,5726 = 50,58 м² (по массе разлитой жидкости 158 кг выходило 99,30 м²)
        [Fact]
        public void LskAreaForCategoryARoom()
        {
            // как LskAdditionalCalculationEditor: включить расчёт, задать данные в диалоге, рассчитать, записать результат
            CLskCalculation lsk(CRoom r)
            {
                r.UpdateCategory();
                Assert.Equal(TRoomCategory.rcA, r.Category);
                var property = r.getProperty<CDoublePropertyWithAdditionalCalculation>();
                // Calculation is switched on before the dialog values are set, as in the editor;
                // the Result written back afterwards is what SLsk shows.
                property.IsCalculated = true;
                var calculation = (CLskCalculation)property.GetAdditionalCalculation();
                // Apr and Bpr are the 1 × 1,2 m glazing sheet used in the KSh step of the expected
                // values.
                Assert.True(calculation.setPropertyValue("Apr", 1.0));
                Assert.True(calculation.setPropertyValue("Bpr", 1.2));
                calculation.Calculate();
                Assert.True(property.setValue(calculation.Result));
                return calculation;
            }

            CRoom gas = room();
            loading(placement(gas), "gas");
            // The room's LaTeX output includes the report of the last LSK calculation.
            Assert.Contains(lsk(gas).LatexReport, gas.LatexCode_Lsk);
            Assert.Equal(27.43, (double)gas.getProperty("SLsk").getValueAsObject(), 2);

            IObject acetone = add(_liquid.getParent(), "CSingleLiquid", "SubstanceName", "Ацетон", "H", 31.36, "Mmolar", 58.08, "Clow", 2.7,
                "Tvsp", -18.0, "Tkip", 56.2, "Ro_liquid", 790.0, "A", 6.37551, "B", 1281.721, "Ca", 237.088, "Pmax", 572.0, "beta", 4.0,
                "SpecificSquareInRoom", 1.0);
            // Square 360 with Length 30 gives a 12 m width; the room temperature is 25 °C.
            CRoom liquid = room(null, 360, "Length", 30.0, "Height", 6.0, "T", 25.0);
            // isLimitedByPlacement caps the spill area at the 40 m² placement, and ByTable takes Z
            // = 0,3 from table А.1.
            add(add(liquid, "CPlacement", "Square", 40.0, "Height", 1.0), "CLiquidLoading", "SubstanceName", acetone, "V", 0.2, "FullVolume", 0.2,
                "isLimitedByPlacement", true, "CalcZMethod", (int)ECalcZMethod.ByTable);
            lsk(liquid);
            Assert.Equal(50.58, (double)liquid.getProperty("SLsk").getValueAsObject(), 2);
        }

        // Теплота сгорания по формуле Менделеева (Земский): Qн = 418·(81·C·nC + 246·H·nH + 26·(N·nN + … − O·nO))/M, кДж/кг.
        // Окно базы веществ создаёт расчёт без родителя: метан CH4 по умолчанию, M = 16,043:
        //      418·(972,891·1 + 247,968·4)/16,043 = 51 191,9 кДж/кг = 51,192 МДж/кг.
        // Расчёт свойства H вещества - дочерний объект вещества, M = его Mmolar: этанол C2H6O, M = 46,07:
        //      418·(972,891·2 + 247,968·6 − 26·15,999·1)/46,07 = 418·3017,616/46,07 = 27 379,3 кДж/кг = 27,379 МДж/кг.
        [Fact]
        public void LowerHeatingValueFromTheElementComposition()
        {
            using var program = new TestProgram();
            var methane = (CLowerHeatingValueCalculation)create("CLowerHeatingValueCalculation");
            IObject liquid = create("CSingleLiquid", create("CSubstanceManager"), "Mmolar", 46.07);
            var ethanol = (CLowerHeatingValueCalculation)create("CLowerHeatingValueCalculation", liquid, "nC", 2.0, "nH", 6.0, "nO", 1.0);

            methane.Calculate();
            ethanol.Calculate();

            Assert.Equal(51.192, methane.Result, 3);
            Assert.Equal(27.379, ethanol.Result, 3);
            // M is taken from the parent liquid's Mmolar.
            Assert.Equal(46.07, ethanol.getPropertyValue<double>("M"));
        }

        // Пользовательский график помещения с газом (ΔP = 30,697 кПа при S = 100 м², см. выше). Входной объект - помещение
        // (AddCustomChartInstrument.afterObjectCreate), параметр - первый из списка, площадь; диапазон по умолчанию 0,8…1,2 её значения,
        // пользователь задаёт 50…100 м², 2 шага. ΔP ∝ 1/Vсв, Vсв = 0,8·S·5: S = 50, 75, 100 -> 30,697·100/S = 61,393; 40,929; 30,697 кПа
        // (ось Y - наибольшее ΔP участков). При S > 108 м² выполняется условие Д.1 (100m/(ρг·Vсв) < 0,5·Cнкпр) и Z считается по прил. Д.
        [Fact]
        public void CustomChartComputesPressureOverTheInputParameterRange()
        {
            CRoom r = room();
            loading(placement(r), "gas");
            var chart = (CCustomChart)add(r, "CCustomChart");
            // Choosing the room as input object selects Square as the parameter and sets the range
            // to 0,8…1,2 of 100 m².
            chart.InputParameterObject = r;
            Assert.Same(r.getProperty("Square"), chart.InputParameter);
            Assert.Equal((80.0, 120.0), (chart.InputParameterMinimum, chart.InputParameterMaximum));
            // Two steps over 50…100 give three points, 25 m² apart.
            foreach ((string name, object value) in new (string, object)[] { ("InputParameterMinimum", 50.0), ("InputParameterMaximum", 100.0), ("InputParameterSteps", 2) })
                Assert.True(chart.setPropertyValue(name, value), name);

            chart.Calc(); // CustomChartPanel, кнопка «Обновить»; CCustomChartRenderer рисует Points

            Assert.Equal(new[] { 50.0, 75, 100 }, chart.Points.Select(p => p.Key));
            Assert.Equal(new[] { 61.393, 40.929, 30.697 }, chart.Points.Select(p => Math.Round(p.Value, 3)));
            // The room's Square is back at 100 after the sweep.
            Assert.Equal(100, r.Square);
        }

        // Помещение из JSON без модели; метановая нагрузка как выше -> А; без расстояния между участками В4 - пояснение вместо категории
        [Fact]
        public void ProjectFileBuilderCalculatesARoomFromJson()
        {
            const string gas = @"{ ""$type"": ""gasLoading"", ""ApparatusVolume"": 1, ""Pressure"": 1000, ""Temperature"": 20,
                ""BurnableSubstance"": { ""$type"": ""singleGas"", ""Name"": ""Метан"", ""LowerHeatingValue"": 50, ""MolarMass"": 16.04,
                ""NKPR"": ""5,28"", ""MaximumExplosionPressure"": 706, ""Beta"": 2 } }";
            const string wood = @"{ ""$type"": ""solidLoading"", ""Mass"": 40, ""BurnableSubstance"": { ""$type"": ""solid"", ""Name"": ""Древесина"",
                ""LowerHeatingValue"": 20, ""CriticalDensityOfTheIncidentRadiantFlux"": 12 } }";
            string json(string name, string placements) =>
                @"{ ""Name"": """ + name + @""", ""Length"": 10, ""Width"": 10, ""Height"": 5, ""Placements"": [ " + placements + " ] }";
            string folder = Path.Combine(Path.GetTempPath(), "categories-tests-" + Guid.NewGuid().ToString("N"));

            McpProjectFileResult a = ProjectFileBuilder.BuildProjectFile(McpJson.DeserializeRoom(json("Газовая",
                @"{ ""Name"": ""Уч1"", ""Height"": 1, ""Loadings"": [ " + gas + " ] }")), folder);
            // Two 5 m² placements with 40 kg of wood give g = 20·40/5 = 160, so both are В4
            // without a distance and only a note is produced.
            McpProjectFileResult v4 = ProjectFileBuilder.BuildProjectFile(McpJson.DeserializeRoom(json("Склад",
                @"{ ""Name"": ""Уч1"", ""Square"": 5, ""Height"": 1, ""Loadings"": [ " + wood + @" ] },
                  { ""Name"": ""Уч2"", ""Square"": 5, ""Height"": 1, ""Loadings"": [ " + wood + " ] }")), folder);

            // The category comes back as the localized string.
            Assert.Equal(TRoomCategory.rcA.ToLocalizedString(), a.Category);
            Assert.Null(a.CalculationNote);
            // файл хранит рассчитанную категорию и открывается в программе (шаги OPEN_PROJECT: ProjectFileTests.open);
            // после загрузки программа сбрасывает категории (CCategoriesModel.executeAfterLoad), расчёт даёт ту же
            using (Package package = Package.Open(a.FileName, FileMode.Open, FileAccess.Read))
                Assert.Contains(@"<Property name=""CategoryToString"">А</Property>",
                    new StreamReader(package.GetPart(new Uri("/objects.xml", UriKind.Relative)).GetStream()).ReadToEnd());
            // A fresh program opens the saved file; categories are reset on load, so
            // UpdateCategory must run before the check.
            using (var program = new TestProgram())
            {
                Assert.True(ProjectFileTests.open(a.FileName));
                IRoom opened = program.Model.getFirstObject<IRoom>();
                opened.UpdateCategory();
                Assert.Equal(("Газовая", TRoomCategory.rcA), (opened.Name, opened.Category));
            }
            // Without a category the result carries a note instead.
            Assert.Null(v4.Category);
            Assert.False(string.IsNullOrEmpty(v4.CalculationNote));
            Directory.Delete(folder, true);
        }
    }
}
