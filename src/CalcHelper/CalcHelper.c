/* CalcHelper.dll: собственные расчётные функции программы по СП 12.13130 (приложения А и Б),
   которые импортирует categories.CalcHelperDLL (008_BaseClasses). Собирается из этого файла при сборке
   categoriesBaseClasses. Маршалинг: double по значению, double[] как указатель, int 32 бита,
   bool как 4-байтовый BOOL, соглашение Winapi (stdcall на x86 Windows, иначе cdecl). */

#include <math.h>

#ifdef _WIN32
#define EXPORT __declspec(dllexport)
#define CALL __stdcall
#else
#define EXPORT __attribute__((visibility("default")))
#define CALL
#endif

/* Пожарная нагрузка вещества, МДж (Б.2): Q = G·Qн; H, height не входят в формулу */
EXPORT double CALL CalcQ(double substance_H, double loading_m, double _Hparam, double height)
{
    return loading_m * substance_H;
}

/* Удельная пожарная нагрузка, МДж/м² (Б.3): g = Q/S, S не менее 10 м² */
EXPORT double CALL Calc_gsum(double Square, double _Qsum, double _Hparam)
{
    return _Qsum / (Square < 10.0 ? 10.0 : Square);
}

/* Условие (Б.5): Q >= 0,64·gт·H²; gт = 2200 МДж/м² при 1400 < g <= 2200 */
EXPORT int CALL Q_above_064gH_rcV1(double _Qsum, double _Hparam, double _gsum)
{
    return _Qsum >= 0.64 * 2200.0 * _Hparam * _Hparam;
}

/* Условие (Б.5) при 180 < g <= 1400: gт = 1400 МДж/м² */
EXPORT int CALL Q_above_064gH_rcV2(double _Qsum, double _Hparam, double _gsum)
{
    return _Qsum >= 0.64 * 1400.0 * _Hparam * _Hparam;
}

/* Скорость воздушного потока при аварийной вентиляции, м/с: u = (A/3600)·L, A в ч⁻¹, L в м */
EXPORT double CALL Room_v(double A_hour, double Length)
{
    return A_hour / 3600.0 * Length;
}

/* Плотность воздуха при расчётной температуре T, °C, кг/м³: ρ = M/(V0·(1 + 0,00367·T)), M = 29 */
EXPORT double CALL Room_Ro(double T)
{
    return 29.0 / (22.413 * (1.0 + 0.00367 * T));
}

/* Свободный объём помещения, м³: 80 % геометрического */
EXPORT double CALL Room_Vsv(double Square, double Height)
{
    return 0.8 * Square * Height;
}

/* Линейная интерполяция между точками (x1, y1) и (x2, y2) */
EXPORT double CALL interpolate(double x, double x1, double x2, double y1, double y2)
{
    return x1 == x2 ? y1 : y1 + (y2 - y1) * (x - x1) / (x2 - x1);
}

/* Линейная интерполяция по таблице (X по возрастанию); вне таблицы — значение на ближайшей границе */
EXPORT double CALL interpolateArray(const double *X, int X_Length, const double *Y, int Y_Length, double x)
{
    int n = X_Length < Y_Length ? X_Length : Y_Length, i;
    if (n <= 0)
        return NAN;
    if (x <= X[0])
        return Y[0];
    for (i = 1; i < n; i++)
        if (x <= X[i])
            return interpolate(x, X[i - 1], X[i], Y[i - 1], Y[i]);
    return Y[n - 1];
}

/* Коэффициент пыления Kп: 1,0 при дисперсности менее 350 мкм, иначе 0,5 */
EXPORT double CALL Calc_Kp(double Disp)
{
    return Disp < 350.0 ? 1.0 : 0.5;
}

/* Масса пыли, оседающей за межуборочный период, кг (А.22): m = M·(1 - α)·β */
EXPORT double CALL Calc_mА22(double mroom, double alpha, double beta)
{
    return mroom * (1.0 - alpha) * beta;
}

/* То же по интенсивности пылеотложений (А.23): m = G·F·τ·(1 - α) */
EXPORT double CALL Calc_mА23(double Gp, double Fp, double Tdusting, double alpha)
{
    return Gp * Fp * Tdusting * (1.0 - alpha);
}
