namespace categories.Objects.AdditionalCalculation.Lsk
{
    /// <summary>
    /// Входные данные для расчета ЛСК.
    /// Единицы измерений – выдержаны смешанные системы (размеры в м, давления – кПа),
    /// как это принято в самих формулах Рекомендаций (см. п. 2.15 – 2.18).
    /// Значения по умолчанию – смысловые: для каждого типа ЛСК нужные поля задаются явно.
    /// </summary>
    public class LskInput
    {
        /// <summary> Длина помещения A, м </summary>
        public double RoomLength;
        /// <summary> Ширина помещения B, м </summary>
        public double RoomWidth;
        /// <summary> Высота помещения H, м </summary>
        public double RoomHeight;
        /// <summary> Масса горючего m, кг </summary>
        public double M;
        /// <summary> Максимальная нормальная скорость распространения пламени Uнmax, м/с </summary>
        public double Unmax = double.NaN;
        /// <summary> Признак водородовоздушной смеси (для остальных смесей при Uнр &gt; 0,5 м/с коэффициент α умножается на 1,3) </summary>
        public bool IsHydrogen;
        /// <summary> Пылевзрывоопасная среда </summary>
        public bool IsDust;
        /// <summary> Пылевоздушная смесь скорости Uн &lt; 0,5 м/с: в формуле (2) коэффициент 0,5 (п. 2.9 Рекомендаций) </summary>
        public bool IsLowSpeedDust;
        /// <summary> Максимальная скорость нарастания давления dP/dt, кПа/с (прил. 4) – только для пылевоздушных смесей, когда Uнmax не определено (п. 2.8 – 2.9) </summary>
        public double DustDPdt = double.NaN;
        /// <summary> Максимальное давление взрыва смеси Pмакс, кПа (прил. 4) для расчета Uнmax по dP/dt (п. 2.9) </summary>
        public double DustPmax = double.NaN;

        /// <summary> Доля свободного объема Θ, % (п. 1.7). По умолчанию 20 % (п. 3.2) </summary>
        public double Theta = 20.0;
        /// <summary> Начальная температура смеси z0, °С (п. 1.7). По умолчанию 20 °С (п. 3.3) </summary>
        public double T0 = 20.0;
        /// <summary> Коэффициент участия горючего во взрыве Z (п. 1.3). По умолчанию 1 </summary>
        public double Z = 1.0;
        /// <summary> Концентрация по нижнему концентрационному пределу распространения пламени Cнкпр, кг/м³ (прил. 1/2) </summary>
        public double Cnkpr = double.NaN;
        /// <summary> Максимальная в пределах частных диапазонов концентрация Cmax, кг/м³ (прил. 1/2) </summary>
        public double Cmax = double.NaN;
        /// <summary> Количество теплоты сгорания горючего εс при нижнем концентрационном пределе распространения пламени, кДж/кг (прил. 1/2). Если не задано – принимается по умолчанию 8 кДж/кг (п. 2.1) </summary>
        public double EpsSnkpr = double.NaN;
        /// <summary> Максимальное в пределах частных диапазонов количество теплоты сгорания gmax·εс, кДж/кг (прил. 1/2) </summary>
        public double EpsSmax = double.NaN;
        /// <summary> Количество теплоты взаимодействия горючий газ – стенка εр, кДж/кг (прил. 1/2). Если не задано – используется коэффициент 6,53 (п. 2.3) </summary>
        public double EpsRnkpr = double.NaN;
        /// <summary>
        /// Maximum heat of wall interaction εр,max within the partial ranges, kJ/kg (app. 1/2), the
        /// counterpart of EpsRnkpr. The NaN default means "not given". Test it with double.IsNaN,
        /// because NaN compares unequal to everything, including itself, so an == check never
        /// matches. HasEpsR in the result describes both εр values as given, so set this together
        /// with EpsRnkpr. The EpsRnkpr note says the 6.53 coefficient is used when εр is not given.
        /// Arithmetic on an unset NaN yields NaN rather than an exception, so a forgotten value
        /// appears as NaN in the results instead of stopping the calculation.
        /// </summary>
        public double EpsRmax = double.NaN;
        /// <summary> Плотность при нормальных условиях горючего ρнкпр, кг/м³ (прил. 1/2) </summary>
        public double RoNkpr = double.NaN;
        /// <summary> Плотность при нормальных условиях горючего газа с максимальными значениями концентраций ρгmax, кг/м³ (прил. 1/2). Если не задано – расчет по упрощенной формуле (п. 2.5) </summary>
        public double RoMax = double.NaN;
        /// <summary> Допустимое избыточное давление во взрывозащитном помещении ΔPдоп, кПа. По умолчанию 5 кПа </summary>
        public double DPdop = 5.0;
        /// <summary> Рассматриваемый тип ЛСК </summary>
        public LskKind Kind;
        /// <summary> Размер Hзп, уменьшающий вскрываемую часть поворотной панели, м </summary>
        public double Hzp;
        /// <summary> Размер вскрывающегося элемента (стекла или панели) вдоль направления a, м (п. 2.14, 2.15) </summary>
        public double Apr;
        /// <summary> Размер вдоль оси вращения/основания b, м (п. 2.14, 2.15) </summary>
        public double Bpr;
        /// <summary> Нагрузка при вскрытии проемов p1, кПа (п. 2.14) </summary>
        public double Prv;
        /// <summary> Нагрузка p2, кПа (п. 2.14) </summary>
        public double Pdn;
        /// <summary> Масса подвижной части элемента ЛСК Mлск, кг (п. 2.16) </summary>
        public double MLsk;
        /// <summary> Расположение оси вращения ЛСК – только для панелей с поворотным элементом </summary>
        public LskHinge Hinge;
        /// <summary> Нормативная снеговая нагрузка pсн, кПа (п. 2.18) – только для вскрывающихся элементов покрытия (пятый тип) </summary>
        public double Prsn = double.NaN;
        /// <summary>
        /// Толщина стекла ЛСК, мм (п. 2.15): размеры стекла Ast/Bst = (aпр/bпр) + 3·δ,
        /// таблицы 4/5. По умолчанию 4 мм.
        /// </summary>
        public int GlassThicknessMm = 4;
        /// <summary> Нагрузка от собственной массы элемента покрытия pс.м, кПа (п. 2.18) – только для кровельного ЛСК пятого типа </summary>
        public double Psm = double.NaN;
    }
}
