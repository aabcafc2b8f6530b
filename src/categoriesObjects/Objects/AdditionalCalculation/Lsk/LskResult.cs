using System.Collections.Generic;

namespace categories.Objects.AdditionalCalculation.Lsk
{
    /// <summary>
    /// Результаты расчета ЛСК.
    /// Все промежуточные величины сохраняются, чтобы итоговые значения можно было проверить.
    /// </summary>
    public class LskResult
    {
        /// <summary> Объем помещения Vпом, м³ </summary>
        public double Vpom;
        /// <summary> Свободный объем Vсв, м³ (п. 1.7) </summary>
        public double Vsv;
        /// <summary> Нормативная максимальная нормальная скорость распространения пламени Uнmax, м/с </summary>
        public double Unmax;
        /// <summary> Признак того, что Uнmax вычислена по dP/dt по формуле (7) (процесс взрыва пылевоздушной смеси) </summary>
        public bool UnmaxFromDust;
        /// <summary> Эквивалентный радиус Rэ горящей смеси, м (п. 2.1) </summary>
        public double Re;
        /// <summary> Расчетная максимальная нормальная скорость распространения пламени Uнр = 0,55·Uнmax, м/с (п. 1.5 прил. 4 СНиП 31-06–2009) </summary>
        public double Unr;
        /// <summary> Количество теплоты сгорания горючего εс, кДж/кг (п. 2.1) </summary>
        public double EpsS;
        /// <summary> Признак того, что εс принято по умолчанию 8 кДж/кг (п. 2.1) </summary>
        public bool EpsSByDefault;
        /// <summary> Признак того, что εс принято по п. 2.1 – «не менее чем 6 кДж/кг» </summary>
        public bool EpsSClamped;
        /// <summary> Коэффициент заполнения объема смесью μv (формула (1), с ограничением 1) </summary>
        public double MuV;
        /// <summary> Коэффициент заполнения объема смесью по формуле (1) без ограничения – для диагностики </summary>
        public double MuVraw;
        /// <summary> Коэффициент μv* (п. 2.4) для расчета ρ0 </summary>
        public double MuVstar;
        /// <summary> Расчетный видимый объем пламени Vпл, м³ (п. 2.3) </summary>
        public double Vpl;
        /// <summary> Расчетный видимый объем пожара от горючего – min(Vпл, Vпом), м³ (п. 2.3) </summary>
        public double V;
        /// <summary> Признак того, что заданы εр,нкпр и εр,max (п. 2.3) </summary>
        public bool HasEpsR;
        /// <summary> Значение коэффициента α при малом разрушении ЛСК (прил. 5) </summary>
        public double AlphaSmall;
        /// <summary> Значение коэффициента α при большом разрушении ЛСК (прил. 5) </summary>
        public double AlphaLarge;
        /// <summary> Коэффициент, учитывающий разрушение ЛСК, α (п. 1.5) </summary>
        public double Alpha;
        /// <summary> Коэффициент μ1 (п. 1.8) </summary>
        public double Mu1;
        /// <summary> Коэффициент μ2 (п. 1.8) </summary>
        public double Mu2;
        /// <summary> Коэффициент βμ (п. 1.8) </summary>
        public double BetaMu;
        /// <summary> Коэффициент формы Kф без поправок </summary>
        public double KfRaw;
        /// <summary> Коэффициент формы Kф с ограничением от 0,35 до 1 </summary>
        public double Kf;
        /// <summary> Плотность газовоздушной смеси при начальной температуре смеси z0 ρ0, кг/м³ (п. 1.7) </summary>
        public double Ro0;
        /// <summary> Признак того, что ρ0 вычислена по упрощенной формуле (п. 2.5) </summary>
        public bool Ro0Simplified;
        /// <summary> Требуемая (расчетная) площадь оконных проемов, обрешетки или ЛСК (вскрываемых элементов) Sотк,р, м² (п. 2.2) </summary>
        public double Sotkr;
        /// <summary> Значения коэффициента вскрытия Kвскр (п. 2.14 – 2.19):
        /// для стекол – Kвскр,р, для панелей и покрытия – до ограничения значением 1 </summary>
        public double KvskrRaw;
        /// <summary>
        /// Opening coefficient Kвскр actually applied. For panels and roof elements it is KvskrRaw
        /// limited to 1, so a raw 1.2 becomes 1. For glass, KvskrRaw holds Kвскр,р.
        /// </summary>
        public double Kvskr;
        /// <summary> Расчетная площадь ЛСК Sлск, м² (п. 1.6) </summary>
        public double Slsk;

        // --- Промежуточные величины ---

        /// <summary> Расчетная видимая скорость распространения пламени Uр, м/с (п. 2.4) </summary>
        public double Up;
        /// <summary>
        /// Whether Uр meets the п. 2.4 condition. The Warnings note gives Uр &gt; 65 m/s as a
        /// breach that still yields a number, so a false value here does not stop the calculation.
        /// It defaults to false, unlike the flags below, so it reads as failed until a check sets
        /// it.
        /// </summary>
        public bool UpIsOk;
        /// <summary> Признак выполнения геометрического условия (линейные размеры помещения отличаются не более чем в 10 раз, п. 1.2 Рекомендаций) </summary>
        public bool GeometryIsOk;
        /// <summary> Признак выполнения условия ΔPдоп ≤ 75 кПа (область применимости формулы (2)) </summary>
        public bool DPdopIsOk;
        /// <summary> Для проемов, заполненных стеклом – Ast, Bst, м, и площадь стекла Sst, м² (п. 2.15) </summary>
        public double Ast, Bst, Sst;
        /// <summary> Для проемов, заполненных стеклом – λ = Ast/Bst </summary>
        public double LambdaSt;
        /// <summary> Для проемов, заполненных стеклом – коэффициент KSh (табл. 4) </summary>
        public double KSh;
        /// <summary> Для проемов, заполненных стеклом – коэффициент Kλ (табл. 5) </summary>
        public double KLambda;
        /// <summary> Для проемов, заполненных стеклом – поправленное значение ΔPдоп,* (формула (23)) </summary>
        public double DPdopStar;
        /// <summary> Площадь одного элемента ЛСК Sлск,эл, м² </summary>
        public double SLskElement;
        /// <summary> Для панелей и покрытия – давление вскрытия ЛСК Δpвскр, кПа (п. 2.14 – 2.18) </summary>
        public double DpVskr;
        /// <summary> Для панелей и покрытия – значение Y (формула (33) или (41)) </summary>
        public double Y;
        /// <summary> Для панелей и покрытия – коэффициент Kп.в (табл. 6) </summary>
        public double Kpv;
        /// <summary> Для панелей и покрытия – коэффициент KΔ = ΔPдоп/Δpвскр (формула (32)) </summary>
        public double KDelta;
        /// <summary> Для панелей и покрытия – поправочные коэффициенты Ksm, Kзп </summary>
        public double Ksm, Kzp;
        /// <summary> Для кровельных ЛСК – расчетная нагрузка p2, кПа </summary>
        public double PdnCalculated;
        /// <summary> Расчетная масса подвижного элемента покрытия (формула (39)), кг (только для кровельных ЛСК) </summary>
        public double MLskCalculated;
        /// <summary>
        /// The checks below start as true. A flag only becomes false if the check for that ЛСК kind
        /// runs and fails, so kinds the check does not concern (e.g. glass for roof checks) keep
        /// true. This flag covers Δpвскр for panels and roof.
        /// </summary>
        public bool DpVskrIsOk = true;
        /// <summary>
        /// Y from formula (33) or (41) lies within the range the Kп.в table covers.
        /// </summary>
        public bool YIsOk = true;
        /// <summary>
        /// Psm check; it only concerns the fifth-type roof ЛСК.
        /// </summary>
        public bool PsmIsOk = true;
        /// <summary>
        /// Roof area condition; it only concerns roof ЛСК.
        /// </summary>
        public bool RoofAreaIsOk = true;
        /// <summary> Множитель коэффициента α: 0,5 – пылевоздушная смесь с Uн &lt; 0,5 м/с (п. 2.9), 1,3 – смеси кроме водородовоздушных при Uнр &gt; 0,5 м/с </summary>
        public double AlphaModifier = 1.0;

        /// <summary> Предупреждения – нарушения рекомендательных условий, при которых методика все же выдает число (например, Uр &gt; 65 м/с – п. 2.4) </summary>
        public List<string> Warnings = new List<string>();
        /// <summary> Ошибки – методика не может быть выполнена (расчет прерывается) </summary>
        public List<string> Errors = new List<string>();

        /// <summary>
        /// Depends only on Errors: an empty list gives true. Warnings and false *IsOk flags such as
        /// GeometryIsOk or DPdopIsOk do not change it on their own.
        /// </summary>
        public bool IsOk { get { return Errors.Count == 0; } }
    }
}
