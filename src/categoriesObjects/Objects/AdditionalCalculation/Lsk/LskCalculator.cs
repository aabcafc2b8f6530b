using System;
using System.Linq;

namespace categories.Objects.AdditionalCalculation.Lsk
{
    /// <summary>
    /// Расчет взрывоустойчивости производственных зданий, сооружений, помещений и технологического оборудования,
    /// вызванной действием внутреннего избыточного давления, с использованием легкосбрасываемых конструкций (ЛСК).
    /// </summary>
    public static class LskCalculator
    {
        /// <summary>
        /// Standard gravity in m/s². Pressures here are in kPa, so they are multiplied by 1000 to
        /// get Pa before being compared with a weight M·g in newtons.
        /// </summary>
        private const double g = 9.81;

        /// <summary> Кубический корень </summary>
        public static double Cbrt(double x) => Math.Pow(x, 1.0 / 3.0);

        /// <summary>
        /// Эквивалентный радиус Rэ горящей смеси (пп. 2.1, 2.5, 2.9), м:
        /// Rэ = 0,62·Vпом^(1/3).
        /// </summary>
        public static double EquivalentRadius(double vPom) => 0.62 * Cbrt(vPom);

        /// <summary>
        /// Максимальная нормальная скорость распространения пламени пылевоздушной смеси, м/с (формула (7)):
        /// Uнmax = (dP/dt)max·Rэ / (1200·Pмакс)
        /// </summary>
        public static double UnmaxForDust(double dPdtMax, double pMax, double vPom) =>
            dPdtMax * EquivalentRadius(vPom) / (1200.0 * pMax);

        /// <summary>
        /// Выполнить расчет ЛСК.
        /// </summary>
        public static LskResult Calculate(LskInput input)
        {
            // The result is always returned, even when inputs are missing. Callers must check
            // IsOk, Errors and Warnings rather than expect an exception.
            var r = new LskResult();

            // ---------- Объем помещения, max нормальная скорость распространения пламени ----------
            bool roomIsValid = !double.IsNaN(input.RoomLength) && !double.IsNaN(input.RoomWidth) &&
                               input.RoomLength > 0 && input.RoomWidth > 0 && input.RoomHeight > 0;
            // A NaN height fails the > 0 test, so all three sizes are guarded. When the room is
            // invalid, Vpom keeps its LskResult default and an error is added further down.
            if (roomIsValid) r.Vpom = input.RoomLength * input.RoomWidth * input.RoomHeight; // п. 1.2 Рекомендаций

            // п. 2.9: процесс взрыва пылевоздушной смеси – Uнmax по dP/dt по формуле (7)
            r.Unmax = input.Unmax;
            // An explicitly given Uнmax always wins. The dust formula is used only when Uнmax is
            // NaN, and it needs a valid room because Rэ depends on Vpom.
            if (double.IsNaN(r.Unmax) && roomIsValid && !double.IsNaN(input.DustDPdt) && input.DustDPdt > 0 &&
                !double.IsNaN(input.DustPmax) && input.DustPmax > 0)
            {
                // Example: Vpom = 1000 gives a cube root of 10, so Rэ = 6.2. With dP/dt = 60000
                // and Pmax = 700, Uнmax = 60000·6.2/(1200·700) ≈ 0.443.
                r.Re = EquivalentRadius(r.Vpom);
                r.Unmax = UnmaxForDust(input.DustDPdt, input.DustPmax, r.Vpom);
                r.UnmaxFromDust = true;
            }
            // Problems are collected rather than thrown, so one pass reports every missing input
            // at once.
            if (double.IsNaN(r.Unmax) || r.Unmax <= 0) r.Errors.Add("Не задана максимальная нормальная скорость распространения пламени Uнmax.");

            // Концентрации
            if (double.IsNaN(input.Cnkpr) || input.Cnkpr <= 0 || double.IsNaN(input.Cmax) || input.Cmax <= 0)
                r.Errors.Add("Не заданы массовые концентрации горючего Cнкпр и Cmax.");
            if (input.M <= 0) r.Errors.Add("Масса горючего m не определена (нет включенных нагрузок?).");
            if (input.Z <= 0) r.Errors.Add("Коэффициент участия горючего во взрыве Z не определен.");

            // Геометрия
            if (!roomIsValid) r.Errors.Add("Не заданы длина и ширина помещения (нужны для коэффициента формы Kф).");

            if (input.DPdop <= 0) r.Errors.Add("Не задано допустимое избыточное давление ΔPдоп.");

            // Every division below relies on these checks: Vpom > 0, Z > 0, ΔPдоп > 0 and Cнкпр +
            // Cmax > 0.
            if (!r.IsOk) return r;

            // A and B do not depend on which of length or width the user entered first.
            double a = Math.Max(input.RoomLength, input.RoomWidth); // A (наибольшая сторона)
            double b = Math.Min(input.RoomLength, input.RoomWidth); // B (наименьшая сторона)
            double h = input.RoomHeight;

            // ---------- Свободный объем (п. 1.7): Vсв = Vпом·(1 − 0,01Θ) ----------
            r.Vsv = r.Vpom * (1.0 - 0.01 * input.Theta);

            // Область применимости: линейные размеры отличаются не более чем в 10 раз (п. 1.2 Рекомендаций)
            double lMax = Math.Max(a, Math.Max(b, h));
            double lMin = Math.Min(a, Math.Min(b, h));
            // A ratio of exactly 10 still passes. Example: a 30 × 6 × 3 room gives 30/3 = 10, so
            // GeometryIsOk is true. Failing only adds a warning; the calculation continues.
            r.GeometryIsOk = lMax / lMin <= 10.0;
            if (!r.GeometryIsOk)
                r.Warnings.Add("Линейные размеры помещения отличаются более чем в 10 раз – методика формально неприменима (п. 1.2 Рекомендаций).");

            // Для значений ΔPдоп > 75 кПа расчет выполняется, но выдается предупреждение о выходе за границы применимости.
            r.DPdopIsOk = input.DPdop <= 75.0;
            if (!r.DPdopIsOk)
                r.Warnings.Add("ΔPдоп > 75 кПа – вне области применимости формулы (2) Рекомендаций.");

            // ---------- Расчетная максимальная нормальная скорость распространения пламени Uнр (п. 1.5 прил. 4 СНиП 31-06–2009) ----------
            r.Unr = 0.55 * r.Unmax;

            // п. 2.1: количество теплоты εс
            if (double.IsNaN(input.EpsSnkpr) || double.IsNaN(input.EpsSmax))
            {
                // The default of 8 is used when either εс value is missing. The 6 kJ/kg minimum is
                // applied only to the averaged value.
                r.EpsSByDefault = true;
                r.EpsS = 8.0;
            }
            else
            {
                r.EpsS = 0.5 * (input.EpsSnkpr + input.EpsSmax);
                // Example: εс,нкпр = 4 and εс,max = 7 average to 5.5, which is raised to 6. εс ≥ 6
                // also keeps εс − 1 in μ1 positive.
                if (r.EpsS < 6.0) // п. 2.1: «... но не менее 6 кДж/кг»
                {
                    r.EpsSClamped = true;
                    r.EpsS = 6.0;
                }
            }

            // ---------- Коэффициент μv (п. 1.3) ----------
            r.MuVraw = 2000.0 * input.M * input.Z / (r.Vsv * (input.Cnkpr + input.Cmax));
            // Example: m = 10, Z = 0.5, Vсв = 500 and Cнкпр + Cmax = 100 give 2000·5/50000 = 0.2.
            // MuVraw keeps the uncapped value; MuV is capped at 1.
            r.MuV = Math.Min(r.MuVraw, 1.0);

            // μv* = μv / Z  (п. 2.4) – используется в формуле (9) для ρ0
            r.MuVstar = Math.Min(r.MuV / input.Z, 1.0);

            // ---------- Расчетный (видимый) объем пламени Vpl (п. 2.3) ----------
            r.HasEpsR = !double.IsNaN(input.EpsRnkpr) && !double.IsNaN(input.EpsRmax);
            // The 6.53 branch is taken when either εр value is missing.
            r.Vpl = r.HasEpsR
                ? 0.5 * r.MuV * r.Vpom * (input.EpsRnkpr + input.EpsRmax)
                : 6.53 * r.MuV * r.Vpom; // п. 2.3 Рекомендаций
            // The flame volume used for the α lookup never exceeds the room volume.
            r.V = r.Vpl >= r.Vpom ? r.Vpom : r.Vpl; // п. 1.2 Рекомендаций

            // ---------- α: коэффициент при малом/большом разрушении ЛСК (прил. 5) ----------
            r.Alpha = LskTables.Alpha(input.Theta, r.V, out var alphaSmall, out var alphaLarge);
            // These keep the table values before AlphaModifier is applied at the end of this
            // block.
            r.AlphaSmall = alphaSmall;
            r.AlphaLarge = alphaLarge;

            // The low-speed dust rule takes precedence over the 1.3 factor. When neither branch
            // applies, AlphaModifier keeps the value LskResult gives it.
            if (input.IsLowSpeedDust)
            {
                // п. 2.9 Рекомендаций: для пылевоздушных смесей со скоростью Uн < 0,5 м/с в формуле (2)
                // коэффициент 0,5
                r.AlphaModifier = 0.5;
            }
            else if (r.Unr > 0.5 && !input.IsHydrogen)
            {
                // п. 1.5 прил. 4 СНиП 31-06–2009: при Uнр > 0,5 м/с, кроме водородовоздушных, коэффициенты
                // умножаются на 1,3
                r.AlphaModifier = 1.3;
            }
            r.Alpha *= r.AlphaModifier;

            // ---------- μ1, μ2, βμ (п. 1.8) ----------
            r.Mu1 = 0.01 * input.DPdop / (r.EpsS - 1.0);
            r.Mu2 = 1.3 / r.EpsS;
            // βμ ramps linearly from 0 at μ1 to 1 at μ2. The ramp branch is reached only when μ1 <
            // μv < μ2, so its denominator is positive. Example: εс = 8 and ΔPдоп = 5 give μ1 ≈
            // 0.00714 and μ2 = 0.1625; then μv = 0.085 gives βμ ≈ 0.501.
            r.BetaMu = r.MuV <= r.Mu1 ? 0.0 : (r.MuV >= r.Mu2 ? 1.0 : (r.MuV - r.Mu1) / (r.Mu2 - r.Mu1));

            // ---------- Kf (п. 1.8) ----------
            r.KfRaw = (h <= a) ? 0.5 * (b * b + h * h) / Cbrt(r.Vpom * r.Vpom) : 0.5 * (b * b + a * a) / Cbrt(r.Vpom * r.Vpom);
            // Kf goes from 1 at μv = 0.01 to KfRaw at μ2. The interpolation branch needs 0.01 ≤ μv
            // < μ2, so it never divides by zero.
            if (r.MuV < 0.01) r.Kf = 1.0;
            else if (r.MuV >= r.Mu2) r.Kf = r.KfRaw;
            else r.Kf = 1.0 + (r.KfRaw - 1.0) * (r.MuV - 0.01) / (r.Mu2 - 0.01);
            // The final Kf is always within [0.35, 1].
            r.Kf = Math.Min(Math.Max(r.Kf, 0.35), 1.0);

            // ---------- ρ0 – плотность газовоздушной смеси при начальной температуре смеси (формула (9)) ----------
            r.Ro0Simplified = double.IsNaN(input.RoNkpr) || double.IsNaN(input.RoMax);
            double denom = 1.0 + 0.00367 * input.T0;
            // The simplified formula is used when either density is missing. Example: μv* = 0.2
            // and T0 = 20 give (0.0072 + 1.294)/1.0734 ≈ 1.212.
            r.Ro0 = r.Ro0Simplified
                ? (0.036 * r.MuVstar + 1.294) / denom // п. 2.5 Рекомендаций: упрощенная формула без ρg,max и ρнкпр
                : 0.5367 * r.MuVstar * (input.RoNkpr + input.RoMax) / denom + (1.0 - r.MuVstar) * 1.294 / denom;

            // ---------- Sотк,р – требуемая площадь оконных проемов, обрешетки или ЛСК (п. 2.2) ----------
            r.Sotkr = 0.105 * r.Unr * r.Alpha * (r.EpsS - 1.0) * r.BetaMu * r.Kf *
                      Cbrt(r.Vsv * r.Vsv) * Math.Sqrt(r.Ro0) / Math.Sqrt(input.DPdop);

            // ---------- Uр – расчетная видимая скорость распространения пламени (п. 2.4), не более 65 м/с ----------
            r.Up = r.HasEpsR
                ? 0.5 * r.Alpha * r.Unr * (input.EpsRnkpr + input.EpsRmax)
                : 6.53 * r.Alpha * r.Unr;
            // Exceeding 65 m/s only adds a warning; Sотк,р and later values are still computed.
            r.UpIsOk = r.Up <= 65.0;
            if (!r.UpIsOk)
                r.Warnings.Add("Расчетная видимая скорость распространения пламени Uр превышает 65 м/с – требуется расчет конструкций " +
                               "здания на устойчивость к взрывным волнам (п. 2.4 Рекомендаций); применение ЛСК по данной методике неэффективно.");

            // ---------- "Нагрузка" при βμ ≤ 0 ----------
            if (r.BetaMu <= 0.0)
            {
                // With βμ = 0, Sотк,р is already 0. Returning here skips the kind-specific checks,
                // so missing element data is not reported in this case.
                r.Warnings.Add("Коэффициент βμ = 0 (степень заполнения объема помещения взрывоопасной смесью мала) – " +
                               "избыточное давление не превысит ΔPдоп и без устройства ЛСК.");
                r.Kvskr = double.NaN;
                r.Slsk = 0.0;
                return r;
            }

            // ---------- Kвскр – коэффициент вскрытия (п. 2.14 – 2.19) ----------
            switch (input.Kind)
            {
                // A kind not listed in this switch leaves Kvskr as LskResult initializes it.
                case LskKind.GlazingSingle:
                case LskKind.GlazingDouble:
                    CalcGlazing(input, r);
                    break;
                case LskKind.ShiftWallPanel:
                case LskKind.RotaryPanel:
                    CalcPanel(input, r);
                    break;
                case LskKind.RoofShiftPanel:
                    CalcRoofPanel(input, r);
                    break;
            }
            // The kind helpers add errors for missing element data, and Sлск must not be computed
            // from a partial result.
            if (!r.IsOk) return r;

            // ---------- Расчетная площадь ЛСК Sлск (п. 1.6) ----------
            if (r.Kvskr > 0.0)
            {
                r.Slsk = r.Sotkr / r.Kvskr;
            }
            else
            {
                // Infinity signals "cannot be satisfied" without raising an error. The roof-area
                // check below skips this case.
                r.Slsk = double.PositiveInfinity;
                r.Warnings.Add("Коэффициент вскрытия Kвскр = 0 – ЛСК данного типа не вскрывается при принятом ΔPдоп; " +
                               "требуется изменить параметры ЛСК.");
            }

            // Площадь покрытия (ограничение варианта с кровельными панелями)
            if (input.Kind == LskKind.RoofShiftPanel && !double.IsInfinity(r.Slsk))
            {
                // The roof area is taken as the floor plan, length × width.
                double sRoof = input.RoomLength * input.RoomWidth;
                r.RoofAreaIsOk = r.Slsk <= sRoof;
                if (!r.RoofAreaIsOk)
                    r.Warnings.Add("Требуемая площадь ЛСК превышает площадь покрытия помещения – вариант с ЛСК в покрытии неприменим; " +
                                   "рассмотрите организацию очистки покрытия от снега или устройство ЛСК в стенах.");
            }

            return r;
        }

        /// <summary>
        /// Первый тип ЛСК (п. 2.15): все или часть остекленных проемов с приспособлением вскрытия стекол.
        /// </summary>
        private static void CalcGlazing(LskInput input, LskResult r)
        {
            if (input.Apr <= 0 || input.Bpr <= 0)
            {
                r.Errors.Add("Не заданы размеры остекленного проема aпр и bпр.");
                return;
            }

            double delta = input.GlassThicknessMm / 1000.0;
            double minSide = Math.Min(input.Apr, input.Bpr);
            double maxSide = Math.Max(input.Apr, input.Bpr);
            // The glass sheet is 3δ larger than the opening on each side. Ast is always the short
            // side, so LambdaSt ≤ 1. Example: a 1.0 × 1.5 opening with 4 mm glass gives 1.012 ×
            // 1.512 and λ ≈ 0.669.
            r.Ast = minSide + 3.0 * delta;
            r.Bst = maxSide + 3.0 * delta;
            r.Sst = r.Ast * r.Bst;
            r.LambdaSt = r.Ast / r.Bst;

            // Outside the table range, the boundary value is used and a warning is added instead
            // of an error.
            r.KSh = LskTables.KSh(input.GlassThicknessMm, r.Sst, out bool shExtrapolated);
            if (shExtrapolated) r.Warnings.Add("Площадь стекла вне диапазона табл. 4 Рекомендаций – коэффициент KSh принят по границе таблицы.");

            r.KLambda = LskTables.KLambda(r.LambdaSt, out bool lExtrapolated);
            if (lExtrapolated) r.Warnings.Add("Соотношение сторон стекла вне диапазона табл. 5 Рекомендаций – коэффициент Kλ принят по границе таблицы.");

            r.DPdopStar = input.DPdop / (r.KSh * r.KLambda);                      // формула (23)
            // The element area uses the opening size, not the enlarged glass size.
            r.SLskElement = input.Apr * input.Bpr;                                // формулы (24)
            r.KvskrRaw = input.Kind == LskKind.GlazingSingle
                ? LskTables.KvskrGlazingSingle(r.DPdopStar)
                : LskTables.KvskrGlazingDouble(r.DPdopStar);
            r.Kvskr = r.KvskrRaw; // в формулах (24) Kвскр = Kвскр,р
        }

        /// <summary>
        /// Панели ограждающих конструкций – сдвигаемые и поворотные (п. 2.16).
        /// Коэффициент вскрытия ограничивается сверху значением 1,0.
        /// </summary>
        private static void CalcPanel(LskInput input, LskResult r)
        {
            if (input.Apr <= 0 || input.Bpr <= 0)
            {
                r.Errors.Add("Не заданы размеры проема ЛСК aпр и bпр.");
                return;
            }
            // The mass is a divisor in both Y and Kвскр, so it must be positive.
            if (input.MLsk <= 0)
            {
                r.Errors.Add("Не задана масса подвижной части элемента ЛСК Mлск.");
                return;
            }

            bool isRotary = input.Kind == LskKind.RotaryPanel;
            r.SLskElement = input.Apr * input.Bpr;

            // Давление вскрытия Δpвскр (п. 2.14): сдвигаемые конструкции – max{2,0; 3,5·Δp1 + Δp2},
            // поворотные конструкции – max{1,0; 2,5·Δp1 + Δp2}
            r.DpVskr = isRotary
                ? Math.Max(1.0, 2.5 * input.Prv + input.Pdn)
                : Math.Max(2.0, 3.5 * input.Prv + input.Pdn);

            // Требование п. 2.14: Δpвскр ≤ 0,77 ΔPдоп, иначе конструкция ЛСК не удовлетворяет требованию
            r.DpVskrIsOk = r.DpVskr <= 0.77 * input.DPdop;
            // A failed opening-pressure check only adds a warning; Kвскр is still computed.
            if (!r.DpVskrIsOk)
                r.Warnings.Add("Давление вскрытия Δpвскр превышает 0,77·ΔPдоп – конструкция ЛСК не удовлетворяет требованию п. 2.14 Рекомендаций, необходимо облегчить крепление ЛСК.");

            // Δpвскр is at least 1 (rotary) or 2 (sliding), so this never divides by zero.
            r.KDelta = input.DPdop / r.DpVskr; // формула (32)
            r.Kpv = LskTables.Kpv(r.EpsS, r.KDelta, out bool kpvOutOfRange);
            if (kpvOutOfRange) r.Warnings.Add("Значения εс или KΔ вне диапазона табл. 6 Рекомендаций – коэффициент Kп.в принят по границе таблицы.");

            // Критерий Y – формула (33). Для сдвигаемых конструкций Ksm = 1,
            // ограничение Y ≥ 0,3
            r.Y = r.DpVskr * 1000.0 * r.SLskElement / (input.MLsk * g);

            // Sliding panels and vertically hinged rotary panels share Ksm = 1. Y = kPa·1000·m²
            // divided by the weight in N. Example: Δpвскр = 2, S = 1.5 and M = 30 give 3000/294.3
            // ≈ 10.19.
            if (!isRotary || input.Hinge == LskHinge.Vertical)
            {
                r.Ksm = 1.0;
                r.YIsOk = r.Y >= 0.3;
            }
            else if (input.Hinge == LskHinge.HorizontalBottom)
            {
                r.Ksm = 1.0 + 0.3 / r.Y;
                r.YIsOk = r.Y >= 0.5;
            }
            else
            {
                // Any hinge other than Vertical or HorizontalBottom falls here.
                r.Ksm = 1.0 - 0.6 / r.Y;
                r.YIsOk = r.Y >= 1.0;
            }
            if (!r.YIsOk)
                r.Warnings.Add("Критерий Y меньше минимально допустимого для данного типа ЛСК (п. 2.16 Рекомендаций) – " +
                               "масса ЛСК слишком велика для принятого давления вскрытия; результат имеет оценочный характер.");

            // Kзп – коэффициент, учитывающий, что ЛСК вскрывается от воздействия внутреннего давления не по всей площади
            if (isRotary)
            {
                double aTmp = Math.Min(input.Apr, input.Bpr);
                double bTmp = Math.Max(input.Apr, input.Bpr);
                // A vertical hinge uses the short side and a horizontal hinge uses the long side.
                // Kzp is clamped at 0, and then Kвскр = 0 leads to Sлск = ∞. Example: 1.2 × 2.0
                // with hзп = 0.3 and a vertical hinge gives 0.75.
                r.Kzp = input.Hinge == LskHinge.Vertical ? (aTmp - input.Hzp) / aTmp : (bTmp - input.Hzp) / bTmp;
                if (r.Kzp < 0) r.Kzp = 0;
            }
            else
            {
                r.Kzp = 1.0;
            }

            r.KvskrRaw = r.Sotkr * (input.Apr + input.Bpr) * r.DpVskr * r.Ksm * r.Kzp /
                         (r.Kpv * Math.Pow(r.Alpha, 3) * Math.Pow(r.Unr, 3) * Math.Sqrt(r.Ro0) * input.MLsk); // формула (31)
            // With Kвскр ≤ 1, Sлск is never smaller than Sотк,р.
            r.Kvskr = Math.Min(r.KvskrRaw, 1.0);
        }

        /// <summary>
        /// Пятый тип ЛСК (п. 2.18): вскрывающиеся элементы покрытия.
        /// </summary>
        private static void CalcRoofPanel(LskInput input, LskResult r)
        {
            if (input.Apr <= 0 || input.Bpr <= 0)
            {
                r.Errors.Add("Не заданы размеры проема ЛСК aпр и bпр.");
                return;
            }
            if (double.IsNaN(input.Psm) || input.Psm <= 0)
            {
                r.Errors.Add("Не задана нагрузка от собственной массы элемента покрытия pс.м.");
                return;
            }
            // Zero is accepted here, unlike pс.м, to allow a roof that is cleared of snow.
            if (double.IsNaN(input.Prsn) || input.Prsn < 0)
            {
                r.Errors.Add("Не задана расчетная снеговая нагрузка pр.сн (0 – при организованной очистке покрытия от снега).");
                return;
            }

            r.SLskElement = input.Apr * input.Bpr;

            // п. 5.5.2 абзац 4*: нагрузка от собственной массы pс.м не должна превышать 0,7 кПа
            r.PsmIsOk = input.Psm <= 0.7;
            if (!r.PsmIsOk)
                r.Warnings.Add("Нагрузка от собственной массы элемента покрытия pс.м превышает 0,7 кПа – " +
                               "не выполняется требование СП 4.13130 к легкосбрасываемым конструкциям покрытия.");

            // Давление вскрытия Δpвскр = max{1,5; pс.м + p2 + pр.сн} (абзац пятый п. 2.14)
            r.PdnCalculated = Math.Max(Math.Max(2.5 * input.Prv - input.Psm, 0.0), 0.5 * (input.Psm + input.Prsn));
            // Example: pс.м = 0.5, pр.сн = 1.0 and p1 = 0.4 give p2 = max(0.5, 0.75) = 0.75, so
            // Δpвскр = max(1.5, 2.25) = 2.25.
            r.DpVskr = Math.Max(1.5, input.Psm + r.PdnCalculated + input.Prsn);

            r.DpVskrIsOk = r.DpVskr <= 0.77 * input.DPdop;
            if (!r.DpVskrIsOk)
                r.Warnings.Add("Давление вскрытия Δpвскр превышает 0,77·ΔPдоп – конструкция ЛСК не удовлетворяет требованию п. 2.14 Рекомендаций, необходимо облегчить крепление ЛСК.");

            // Mлск = (pс.м + pр.сн)·1000·Sлск,эл / g (абзац второй п. 2.18)
            r.MLskCalculated = (input.Psm + input.Prsn) * 1000.0 * r.SLskElement / g;

            r.KDelta = input.DPdop / r.DpVskr;
            r.Kpv = LskTables.Kpv(r.EpsS, r.KDelta, out bool kpvOutOfRange);
            if (kpvOutOfRange) r.Warnings.Add("Значения εс или KΔ вне диапазона табл. 6 Рекомендаций – коэффициент Kп.в принят по границе таблицы.");

            // Критерий Y – формула (41)
            r.Y = r.DpVskr * 1000.0 * r.SLskElement / (r.MLskCalculated * g);
            // The area and g cancel, so Y = Δpвскр/(pс.м + pр.сн). Since p2 ≥ 0.5·(pс.м + pр.сн),
            // Y is at least 1.5 up to rounding. The 1e-9 tolerance stops rounding from failing
            // that exact case. Example: 2.25/1.5 = 1.5.
            r.YIsOk = r.Y >= (3.0 / 2.0) - 1e-9;
            if (!r.YIsOk)
                r.Warnings.Add("Критерий Y меньше минимально допустимого для данного типа ЛСК (п. 2.16 Рекомендаций) – " +
                               "масса ЛСК слишком велика для принятого давления вскрытия; результат имеет оценочный характер.");

            // Ksm is never negative. With Y ≥ 1.5 it is at least 1/3.
            r.Ksm = Math.Max(1.0 - 1.0 / r.Y, 0.0);
            r.Kzp = 1.0;

            // The calculated mass is used here, not input.MLsk.
            r.KvskrRaw = r.Sotkr * (input.Apr + input.Bpr) * r.DpVskr * r.Ksm * r.Kzp /
                         (r.Kpv * Math.Pow(r.Alpha, 3) * Math.Pow(r.Unr, 3) * Math.Sqrt(r.Ro0) * r.MLskCalculated); // формула (39)
            r.Kvskr = Math.Min(r.KvskrRaw, 1.0);
        }
    }
}
