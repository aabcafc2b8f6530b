/*
 * Holds digitized curves as parallel arrays and reads intermediate values from them by linear
 * interpolation, in one dimension over a single array or bilinearly over a grid. Each public
 * coefficient method picks its table, applies its own limits or clamping, and then calls
 * Interpolate1D or Interpolate2D, which report through outOfRange when the argument fell outside
 * the table. Alpha combines two grids with fixed weights. A directory of substances with nine
 * numeric parameters is looked up by name through a dictionary of normalized names and aliases,
 * built once on the first lookup.
 */
using System;
using System.Collections.Generic;

namespace categories.Objects.AdditionalCalculation.Lsk
{
    public static class LskTables
    {
        /// <summary>
        /// Immutable record for one directory row; its properties keep the constructor's argument
        /// order, so each new row in Substances must list its nine numbers in that same order.
        /// </summary>
        public sealed class LskSubstanceData
        {
            public LskSubstanceData(string name, double cMax, double roMax, double epsRmax, double epsSmax, double uNmax,
                double cNkpr, double roNkpr, double epsRnkpr, double epsSnkpr, params string[] aliases)
            {
                Name = name;
                Cmax = cMax;
                RoMax = roMax;
                EpsRmax = epsRmax;
                EpsSmax = epsSmax;
                Unmax = uNmax;
                Cnkpr = cNkpr;
                RoNkpr = roNkpr;
                EpsRnkpr = epsRnkpr;
                EpsSnkpr = epsSnkpr;
                // A null aliases array is stored as an empty one, so FindSubstance can iterate
                // Aliases without a null check.
                Aliases = aliases ?? new string[0];
            }

            public string Name { get; }
            public double Cmax { get; }
            public double RoMax { get; }
            public double EpsRmax { get; }
            public double EpsSmax { get; }
            public double Unmax { get; }
            public double Cnkpr { get; }
            public double RoNkpr { get; }
            public double EpsRnkpr { get; }
            public double EpsSnkpr { get; }
            public string[] Aliases { get; }
        }

        #region Рис.5 - коэффициент α (Таблица VII)

        /// <summary>
        /// Axes of both α grids: the first index of Alpha_Small and Alpha_Large follows Alpha_Theta
        /// and the second follows Alpha_V, and both axes must stay strictly increasing for
        /// Interpolate2D.
        /// </summary>
        private static readonly double[] Alpha_Theta = { 3, 6, 10, 15 };
        private static readonly double[] Alpha_V = { 100, 1000, 10000, 100000 };

        /// <summary>
        /// Rows match Alpha_Theta values 3, 6, 10 and 15, columns match Alpha_V values 100 to
        /// 100000; interpolation along V is linear on these raw values.
        /// </summary>
        private static readonly double[,] Alpha_Small =
        {
            { 4, 5, 6, 7 },
            { 5, 7, 10, 15 },
            { 5, 8, 15, 25 },
            { 6, 10, 18, 30 },
        };

        /// <summary>
        /// Same layout as Alpha_Small; Alpha gives this table weight 0.6 and Alpha_Small weight
        /// 0.4.
        /// </summary>
        private static readonly double[,] Alpha_Large =
        {
            { 4, 5, 6, 7 },
            { 4, 5, 6, 10 },
            { 4, 5, 8, 15 },
            { 4, 6, 10, 20 },
        };

        #endregion

        #region Рис.6 - коэффициент Kvskr (остекленные заполнения проемов)

        /// <summary>
        /// Interpolate1D reads Glazing1_K by the index found in Glazing1_P, so the two arrays must
        /// keep equal length (18 points each).
        /// </summary>
        private static readonly double[] Glazing1_P =
        {
            3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20,
        };

        private static readonly double[] Glazing1_K =
        {
            0, .005, .030, .080, .161, .270, .399, .534, .659, .762, .837, .886, .915, .929, .936, .939, .940, .940,
        };

        /// <summary>
        /// Paired with Glazing2_K point by point, 24 points each; the curve starts at 7 rather than
        /// 3.
        /// </summary>
        private static readonly double[] Glazing2_P =
        {
            7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30,
        };

        private static readonly double[] Glazing2_K =
        {
            0, .004, .014, .036, .074, .130, .202, .287, .379, .474, .564, .648, .721, .782, .831, .867, .894, .912, .924, .931, .935, .938, .939, .940,
        };

        #endregion

        #region Рис.7 - коэффициент KSh (Kpr по таблице 4 Рекомендаций)

        /// <summary>
        /// Area axes and coefficient arrays for 3, 4 and 5 mm glass; each _S array must stay
        /// increasing and as long as its _K partner.
        /// </summary>
        private static readonly double[] KSh3_S =
            { .8, 1, 1.2, 1.4, 1.5, 1.6, 1.8 };

        private static readonly double[] KSh3_K =
            { .435, .370, .320, .280, .275, .255, .235 };

        private static readonly double[] KSh4_S =
            { 1, 1.2, 1.4, 1.5, 1.6, 1.8, 2, 2.5 };

        private static readonly double[] KSh4_K =
            { .550, .480, .420, .375, .375, .335, .305, .260 };

        private static readonly double[] KSh5_S =
            { 1.5, 1.6, 1.8, 2, 2.5, 3, 3.5 };

        private static readonly double[] KSh5_K =
            { .535, .500, .450, .410, .340, .285, .250 };

        #endregion

        #region Рис.8 - коэффициент KΛ

        /// <summary>
        /// The KΛ curve falls to 1.00 at 0.7 and rises again on both sides.
        /// </summary>
        private static readonly double[] KLambda_L =
            { 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 1.0 };

        private static readonly double[] KLambda_K =
            { 1.25, 1.11, 1.04, 1.01, 1.00, 1.01, 1.06, 1.15 };

        #endregion

        #region Рис.9 - коэффициент Kpv (плоские и сводчатые покрытия над помещениями, εs >= 6)

        /// <summary>
        /// Kpv_Table rows follow Kpv_EpsS (6 to 10) and its columns follow Kpv_KDelta (1.3 to 5).
        /// </summary>
        private static readonly double[] Kpv_EpsS =
            { 6, 7, 8, 9, 10 };

        private static readonly double[] Kpv_KDelta =
            { 1.3, 1.5, 1.75, 2, 2.5, 3, 3.5, 4, 5 };

        /// <summary>
        /// 5 rows by 9 columns; resizing an axis array without this grid would make Interpolate2D
        /// index past its bounds.
        /// </summary>
        private static readonly double[,] Kpv_Table =
        {
            { 2.39, 1.33, .612, .353, .181, .111, .076, .054, .030 },
            { 3.06, 1.73, .804, .467, .242, .150, .104, .074, .042 },
            { 3.80, 2.18, 1.02, .596, .312, .196, .136, .097, .056 },
            { 4.71, 2.74, 1.29, .737, .400, .253, .177, .126, .074 },
            { 5.88, 3.46, 1.64, .965, .511, .327, .231, .165, .098 },
        };

        #endregion

        #region Интерполяция

        // Линейная интерполяция по таблицам. X должен быть строго возрастающим. Точка x вне диапазона X
        // дает outOfRange = true, а значение берется как у ближайшей границы.

        public static double Interpolate1D(double[] X, double[] F, double x, out bool outOfRange)
        {
            // The flag is set only strictly outside the table, so x equal to an end point counts
            // as inside.
            outOfRange = x < X[0] || x > X[X.Length - 1];

            // Clamping comes before the segment search, so the loop below always finds a segment
            // with X[i-1] < x <= X[i].
            if (x <= X[0])
                return F[0];
            if (x >= X[X.Length - 1])
                return F[F.Length - 1];

            // Example with KLambda_L and KLambda_K, x = 0.35: i = 1, 1.25 + (1.11 − 1.25)·0.05/0.1
            // = 1.18.
            for (int i = 1; i < X.Length; i++)
            {
                if (x <= X[i])
                    return F[i - 1] + (F[i] - F[i - 1]) * (x - X[i - 1]) / (X[i] - X[i - 1]);
            }

            return F[F.Length - 1];
        }

        public static double Interpolate2D(double[] X, double[] Y, double[,] F, double x, double y, out bool outOfRange)
        {
            // Needs at least two points on each axis, since segment indices i+1 and j+1 are always
            // read.
            outOfRange = x < X[0] || x > X[X.Length - 1] || y < Y[0] || y > Y[Y.Length - 1];

            // Finds the last segment start whose next point is still below x, capped at Length −
            // 2, so out-of-range x uses the first or last segment.
            int i = 0;
            while (i < X.Length - 2 && x > X[i + 1])
                i++;

            int j = 0;
            while (j < Y.Length - 2 && y > Y[j + 1])
                j++;

            // Clamped coordinates keep tx and ty within 0..1, so points outside the grid take the
            // edge value instead of extrapolating.
            double xv = Math.Min(Math.Max(x, X[0]), X[X.Length - 1]);
            double yv = Math.Min(Math.Max(y, Y[0]), Y[Y.Length - 1]);

            // A repeated axis value would give a zero divisor; the weight is then taken as 0.
            double tx = X[i + 1] == X[i] ? 0 : (xv - X[i]) / (X[i + 1] - X[i]);
            double ty = Y[j + 1] == Y[j] ? 0 : (yv - Y[j]) / (Y[j + 1] - Y[j]);

            // Interpolates along Y in rows i and i+1, then along X. Example with Alpha_Small, x =
            // 8, y = 1000: i = 1, j = 0, tx = 0.5, ty = 1, r0 = 7, r1 = 8, result 7.5.
            double r0 = F[i, j] + (F[i, j + 1] - F[i, j]) * ty;
            double r1 = F[i + 1, j] + (F[i + 1, j + 1] - F[i + 1, j]) * ty;

            return r0 + (r1 - r0) * tx;
        }

        /// <summary>
        /// α* по Рис.5 и Таблице VII. При V менее 100 кг/м³ α* не определен рисунком,
        /// значение линейно приближается от 2 при V = 0 к α при V = 100 кг/м³.
        /// </summary>
        private static double AlphaFor(double[,] table, double theta, double V, out bool thetaOutOfRange)
        {
            // The grid starts at V = 100, so smaller V takes the value at 100 and blends it toward
            // 2.
            if (V < 100)
            {
                double a100 = Interpolate2D(Alpha_Theta, Alpha_V, table, theta, 100, out thetaOutOfRange);
                // Negative V is treated as 0. Example with Alpha_Small, θ = 3, V = 50: a100 = 4, 2
                // + (4 − 2)·0.5 = 3.
                return 2.0 + (a100 - 2.0) * Math.Max(V, 0) / 100.0;
            }

            double a = Interpolate2D(Alpha_Theta, Alpha_V, table, theta, V, out _);
            // For V of 100 and above, the flag checks θ only against 0..100, so θ outside the
            // grid's 3..15 is clamped by Interpolate2D without raising it.
            thetaOutOfRange = theta < 0 || theta > 100;
            return a;
        }

        /// <summary>
        /// Итоговый коэффициент α. Интерполируется отдельно по двум таблицам Рис.5 и
        /// затем взвешенно складывается: α = 0,4·αМ + 0,6·αБ.
        /// </summary>
        public static double Alpha(double theta, double V, out double alphaSmall, out double alphaLarge)
        {
            // Both tables go through the same V < 100 rule; the range flags are discarded here.
            alphaSmall = AlphaFor(Alpha_Small, theta, V, out _);
            alphaLarge = AlphaFor(Alpha_Large, theta, V, out _);
            // Example θ = 15, V = 100000: αSmall = 30, αLarge = 20, α = 0.4·30 + 0.6·20 = 24.
            return .4 * alphaSmall + .6 * alphaLarge;
        }

        /// <summary>Рис.6 (ΔP*св от 3 до 20 кПа) - одинарное остекление.</summary>
        public static double KvskrGlazingSingle(double dPdopStar)
        {
            // Below the first curve point the coefficient is 0 and above the last it is 0.94, the
            // same values as the table ends. Example 10.5: between .534 and .659, giving .5965.
            if (dPdopStar < 3)
                return 0;
            if (dPdopStar > 20)
                return .94;
            return Interpolate1D(Glazing1_P, Glazing1_K, dPdopStar, out _);
        }

        /// <summary>Рис.6 (ΔP*св от 7 до 30 кПа) - двойное остекление.</summary>
        public static double KvskrGlazingDouble(double dPdopStar)
        {
            // Same scheme as the single-glazing curve, but 30 itself already returns 0.94 without
            // interpolation.
            if (dPdopStar < 7)
                return 0;
            if (dPdopStar >= 30)
                return .94;
            return Interpolate1D(Glazing2_P, Glazing2_K, dPdopStar, out _);
        }

        /// <summary>Рис.7 - Kpr по таблице 4 Рекомендаций ВНИИПО.</summary>
        public static double KSh(int glassThicknessMm, double glassArea, out bool outOfRange)
        {
            double[] s, k;
            // Only 3, 4 and 5 mm have curves; any other thickness throws instead of returning a
            // value.
            switch (glassThicknessMm)
            {
                case 3:
                    s = KSh3_S;
                    k = KSh3_K;
                    break;
                case 4:
                    s = KSh4_S;
                    k = KSh4_K;
                    break;
                case 5:
                    s = KSh5_S;
                    k = KSh5_K;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(glassThicknessMm),
                        "Толщина стекла должна быть 3, 4 или 5 мм (табл. 4 Рекомендаций ВНИИПО)");
            }

            // Area outside the chosen curve takes the nearest end value and sets outOfRange.
            // Example 4 mm, 1.3: between .480 and .420, giving .45.
            return Interpolate1D(s, k, glassArea, out outOfRange);
        }

        /// <summary>Рис.8 - kΛ. При Λ менее 0,3 или более 1 приближается к крайним значениям.</summary>
        public static double KLambda(double lambda, out bool outOfRange)
        {
            // Outside 0.3..1.0 the end values 1.25 or 1.15 are returned and outOfRange is set.
            return Interpolate1D(KLambda_L, KLambda_K, lambda, out outOfRange);
        }

        /// <summary>Рис.9 - Kpv для плоских и сводчатых покрытий над помещениями.</summary>
        public static double Kpv(double epsS, double kDelta, out bool outOfRange)
        {
            // kDelta above 5 is capped before the call, so it never sets outOfRange; kDelta below
            // 1.3 or εs outside 6..10 still do.
            if (kDelta > 5)
                kDelta = 5;
            // Example εs = 6.5, kDelta = 1.3: i = 0, tx = 0.5, ty = 0, giving 2.39 + 0.5·(3.06 −
            // 2.39) = 2.725.
            return Interpolate2D(Kpv_EpsS, Kpv_KDelta, Kpv_Table, epsS, kDelta, out outOfRange);
        }

        #endregion

        #region Таблицы 16-13 и 17-13 (вещества и пылевзвеси)

        /// <summary>
        /// Null until the first FindSubstance call; keys are normalized names and aliases, all
        /// pointing to rows of Substances.
        /// </summary>
        private static Dictionary<string, LskSubstanceData> _index;

        // Нормализация имени для поиска в _index: обрезка пробелов, нижний регистр и ё=е.
        private static string Normalize(string name)
        {
            // Null input becomes an empty string, which FindSubstance treats as not found.
            return (name ?? string.Empty).Trim().ToLowerInvariant().Replace('ё', 'е');
        }

        public static LskSubstanceData FindSubstance(string name)
        {
            // The index is built once and reused; Substances is not read again afterwards.
            if (_index == null)
            {
                _index = new Dictionary<string, LskSubstanceData>();
                foreach (var s in Substances)
                {
                    // The indexer overwrites, so a name or alias that normalizes to an existing
                    // key silently maps to the later row.
                    _index[Normalize(s.Name)] = s;
                    foreach (string alias in s.Aliases)
                        _index[Normalize(alias)] = s;
                }
            }

            string key = Normalize(name);
            // An empty or blank name returns null without touching the dictionary.
            if (key.Length == 0)
                return null;
            if (_index.TryGetValue(key, out var found))
                return found;

            // Имя со скобками не найдено целиком - пробуем часть до первой скобки.
            int bracket = key.IndexOf('(');
            // Example "Мука (высший сорт)": no exact key, so the text before the bracket, "мука",
            // matches the alias of "Мука (1 сорт)". A name starting with a bracket gets no second
            // try.
            if (bracket > 0 && _index.TryGetValue(key.Substring(0, bracket).Trim(), out found))
                return found;

            return null;
        }

        /// <summary>
        /// Exposes the array through the read-only list interface, in table order.
        /// </summary>
        public static IReadOnlyList<LskSubstanceData> AllSubstances => Substances;

        /// <summary>
        /// Arguments in each row: name, nine numbers in constructor order, then any aliases; the
        /// full name, brackets included, is also indexed.
        /// </summary>
        private static readonly LskSubstanceData[] Substances = new[]
        {
            new LskSubstanceData("Акрилонитрил", 117.3, 1.26, 8.1, 9.7, 0.50, 58.6, 1.23, 5.3, 6.4),
            new LskSubstanceData("Аллиловый спирт", 120.8, 1.24, 8.1, 9.7, 0.41, 60.4, 1.23, 5.2, 6.3),
            new LskSubstanceData("Амилен", 79.50, 1.25, 8.1, 9.7, 0.43, 40.00, 1.22, 5.2, 6.3),
            new LskSubstanceData("Аммиак", 163.4, 1.09, 7.2, 8.7, 0.10, 102.5, 1.23, 4.8, 5.8),
            new LskSubstanceData("Ацетальдегид", 141.2, 1.25, 8.1, 9.7, 0.42, 70.6, 1.23, 5.2, 6.3, "уксусный альдегид"),
            new LskSubstanceData("Ацетилен", 90.1, 1.19, 8.6, 10.4, 1.61, 26.7, 1.20, 3.3, 4.00),
            new LskSubstanceData("Ацетон", 121.0, 1.24, 8.1, 9.7, 0.44, 59.0, 1.22, 5.3, 6.4),
            new LskSubstanceData("Бензол", 104.6, 1.27, 7.8, 9.3, 0.47, 62.3, 1.23, 5.1, 6.1),
            new LskSubstanceData("Бутан", 75.8, 1.24, 8.0, 9.6, 0.43, 38.00, 1.22, 5.2, 6.3, "н-бутан"),
            new LskSubstanceData("Бутилацетат", 123.9, 1.23, 8.2, 9.9, 0.38, 62.9, 1.22, 5.2, 6.3),
            new LskSubstanceData("Бутилен", 79.0, 1.25, 8.2, 9.8, 0.44, 38.0, 1.23, 5.1, 6.1, "бутен"),
            new LskSubstanceData("Бутиловый спирт", 92.7, 1.26, 8.2, 9.8, 0.39, 46.3, 1.23, 5.2, 6.2, "бутанол", "н-бутанол"),
            new LskSubstanceData("Винилацетат", 160.0, 1.29, 8.3, 10.0, 0.42, 80.0, 1.24, 5.1, 6.1),
            new LskSubstanceData("Винилацетилен", 87.4, 1.24, 8.3, 9.9, 0.61, 43.7, 1.22, 5.1, 6.2),
            new LskSubstanceData("Водород", 24.7, 0.85, 6.9, 8.3, 2.67, 3.5, 1.14, 2.1, 2.8),
            new LskSubstanceData("Гексан", 82.00, 1.29, 7.9, 9.3, 0.39, 41.00, 1.24, 5.1, 6.1, "н-гексан"),
            new LskSubstanceData("Гексин", 83.7, 1.25, 8.2, 9.9, 0.53, 41.8, 1.23, 5.0, 5.9),
            new LskSubstanceData("Гептан", 93.5, 1.26, 8.1, 9.7, 0.41, 46.8, 1.23, 5.1, 6.1, "н-гептан"),
            new LskSubstanceData("Гептин", 82.4, 1.25, 8.2, 9.8, 0.52, 41.2, 1.23, 5.1, 6.1),
            new LskSubstanceData("Декан", 79.3, 1.25, 8.1, 9.8, 0.39, 39.6, 1.23, 5.1, 6.1, "н-декан"),
            new LskSubstanceData("Дивинил (бутадиен)", 82.9, 1.23, 8.2, 9.9, 0.55, 41.5, 1.22, 5.1, 6.1, "дивинил", "бутадиен", "1,3-бутадиен"),
            new LskSubstanceData("Диметиловый эфир", 125.5, 1.24, 8.3, 9.9, 0.49, 62.8, 1.22, 5.1, 6.2),
            new LskSubstanceData("1,4-Диоксан", 147.9, 1.28, 8.1, 9.7, 0.40, 80.0, 1.23, 5.0, 6.0, "диоксан"),
            new LskSubstanceData("Дихлорметан", 509.3, 1.56, 7.5, 9.0, 0.25, 425.0, 1.47, 5.7, 6.8, "хлористый метилен"),
            new LskSubstanceData("Дихлорэтан", 312.2, 1.41, 7.8, 9.4, 0.28, 173.3, 1.32, 5.6, 6.7, "1,2-дихлорэтан"),
            new LskSubstanceData("Диэтиламин", 90.6, 1.24, 8.1, 9.7, 0.37, 45.3, 1.21, 5.3, 6.3),
            new LskSubstanceData("Диэтиловый эфир", 79.10, 1.23, 7.7, 9.2, 0.50, 40.00, 1.22, 5.1, 6.1, "этиловый эфир", "серный эфир"),
            new LskSubstanceData("Изопентан", 77.1, 1.23, 8.1, 9.7, 0.39, 38.5, 1.20, 5.1, 6.1, "2-метилбутан"),
            new LskSubstanceData("Изопропиламин", 94.8, 1.23, 8.2, 9.9, 0.32, 47.4, 1.22, 5.1, 6.1),
            new LskSubstanceData("Изопропилбензол", 84.1, 1.24, 8.3, 10.0, 0.38, 43.1, 1.21, 5.1, 6.1, "кумол"),
            new LskSubstanceData("Изопропиловый спирт", 111.7, 1.24, 8.1, 9.8, 0.42, 55.8, 1.21, 5.1, 6.1, "изопропанол", "пропанол-2"),
            new LskSubstanceData("Крахмал", 160.0, 1.37, 6.4, 7.7, 0.30, 40.0, 1.25, 2.5, 3.2),
            new LskSubstanceData("Ксилол", 87.0, 1.47, 8.1, 9.7, 0.34, 43.5, 1.21, 5.1, 6.1),
            new LskSubstanceData("Метан", 63.5, 1.13, 7.6, 9.1, 0.28, 31.7, 1.15, 5.0, 6.0),
            new LskSubstanceData("Метиловый спирт", 163.7, 1.23, 8.1, 9.7, 0.54, 81.8, 1.19, 5.2, 6.2, "метанол"),
            new LskSubstanceData("Метилэтилкетон", 110.6, 1.28, 8.2, 9.8, 0.43, 55.3, 1.24, 5.2, 6.2, "бутанон", "бутанон-2"),
            new LskSubstanceData("Мука (1 сорт)", 209.1, 1.38, 9.5, 11.1, 0.30, 42.6, 1.22, 3.3, 4.3, "мука"),
            new LskSubstanceData("Неогексан", 77.7, 1.23, 8.2, 9.8, 0.40, 38.8, 1.21, 5.1, 6.1),
            new LskSubstanceData("Неопентан", 77.0, 1.23, 8.1, 9.7, 0.35, 38.5, 1.21, 5.1, 6.1),
            new LskSubstanceData("Нитрометан", 477.8, 1.46, 8.6, 10.3, 0.45, 239.0, 1.34, 5.5, 6.6),
            new LskSubstanceData("Нитропропан", 196.7, 1.34, 9.4, 11.3, 0.48, 98.4, 1.24, 5.2, 6.2),
            new LskSubstanceData("Нонан", 79.20, 1.24, 8.2, 9.8, 0.43, 39.60, 1.21, 5.1, 6.1, "н-нонан"),
            new LskSubstanceData("Нонен", 80.50, 1.24, 8.3, 10.0, 0.43, 40.30, 1.21, 5.1, 6.1),
            new LskSubstanceData("Октан", 78.10, 1.24, 8.3, 10.0, 0.45, 39.20, 1.21, 5.1, 6.1, "н-октан"),
            new LskSubstanceData("Октен", 80.40, 1.24, 8.4, 10.1, 0.45, 40.20, 1.21, 5.1, 6.1),
            new LskSubstanceData("Оксид углерода", 345.3, 1.15, 7.3, 8.8, 0.85, 172.7, 1.18, 4.6, 5.5, "окись углерода", "монооксид углерода", "угарный газ"),
            new LskSubstanceData("Пентан", 76.80, 1.23, 8.2, 9.8, 0.42, 38.40, 1.20, 5.1, 6.1, "н-пентан"),
            new LskSubstanceData("Пропадиен", 87.8, 1.21, 8.6, 10.3, 0.38, 43.9, 1.17, 5.1, 6.1, "аллен"),
            new LskSubstanceData("Пропан", 74.1, 1.21, 8.1, 9.7, 0.45, 37.1, 1.20, 5.1, 6.1),
            new LskSubstanceData("Пропилен", 78.20, 1.24, 8.2, 9.7, 0.58, 39.10, 1.22, 5.0, 6.0, "пропен"),
            new LskSubstanceData("Пропиловый спирт", 111.7, 1.24, 8.1, 9.7, 0.49, 55.8, 1.21, 5.0, 6.0, "пропанол", "пропанол-1", "н-пропанол"),
            new LskSubstanceData("Пропионовый альдегид", 127.3, 1.24, 8.2, 9.8, 0.50, 63.6, 1.21, 5.2, 6.2, "пропаналь"),
            new LskSubstanceData("Сероуглерод", 302.0, 1.40, 7.2, 8.6, 0.59, 31.7, 1.20, 2.2, 2.7),
            new LskSubstanceData("Стирол", 89.30, 1.24, 8.4, 10.2, 0.57, 31.70, 1.20, 2.2, 2.7),
            new LskSubstanceData("Толуол", 87.6, 1.24, 8.3, 10.0, 0.39, 43.8, 1.21, 5.1, 6.1),
            new LskSubstanceData("Фуран", 126.5, 1.26, 8.5, 10.2, 0.63, 63.3, 1.22, 5.2, 6.2),
            new LskSubstanceData("Фурфурол", 161.4, 1.29, 8.6, 10.3, 0.27, 80.7, 1.25, 5.2, 6.2),
            new LskSubstanceData("Хлористый метил", 258.5, 1.29, 7.9, 9.5, 0.29, 130.0, 1.24, 5.4, 6.5, "хлорметан", "метилхлорид"),
            new LskSubstanceData("Хлористый этил", 175.9, 1.28, 8.1, 9.7, 0.25, 88.0, 1.23, 5.3, 6.3, "хлорэтан", "этилхлорид"),
            new LskSubstanceData("Хлорпропан", 146.0, 1.27, 8.2, 9.8, 0.28, 73.8, 1.23, 5.3, 6.3),
            new LskSubstanceData("Циклогексан", 80.00, 1.23, 8.1, 9.7, 0.43, 40.00, 1.22, 5.1, 6.1),
            new LskSubstanceData("Циклогексанон", 104.2, 1.26, 8.2, 9.8, 0.70, 52.1, 1.22, 5.2, 6.2),
            new LskSubstanceData("Циклопентан", 79.6, 1.23, 8.1, 9.7, 0.38, 39.8, 1.21, 5.1, 6.1),
            new LskSubstanceData("Циклопропан", 83.9, 1.22, 8.3, 10.0, 0.50, 42.0, 1.19, 5.2, 6.2),
            new LskSubstanceData("1,2-Эпоксиэтан", 142.0, 1.28, 8.3, 10.0, 0.90, 71.0, 1.24, 5.1, 6.1, "окись этилена", "оксид этилена", "этиленоксид"),
            new LskSubstanceData("Этан", 72.6, 1.19, 7.9, 9.5, 0.45, 36.3, 1.20, 5.1, 6.1),
            new LskSubstanceData("Этиламин", 81.0, 1.24, 8.1, 9.7, 0.32, 42.0, 1.21, 5.2, 6.2),
            new LskSubstanceData("Этилацетат", 147.6, 1.28, 8.2, 9.8, 0.37, 73.8, 1.24, 5.2, 6.2),
            new LskSubstanceData("Этилен", 73.8, 1.18, 8.3, 10.0, 0.74, 36.9, 1.18, 5.1, 6.1),
            new LskSubstanceData("Этиленамин", 92.6, 1.24, 8.1, 9.7, 0.46, 46.8, 1.21, 5.2, 6.2, "этиленимин"),
            new LskSubstanceData("Этиловый спирт", 125.5, 1.27, 8.1, 9.7, 0.56, 62.7, 1.21, 5.2, 6.2, "этанол", "спирт этиловый"),
            new LskSubstanceData("Этилформиат", 174.50, 1.28, 8.1, 9.7, 0.40, 87.30, 1.24, 5.3, 6.3),
        };

        #endregion
    }
}
