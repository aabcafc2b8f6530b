/*
 * Binds static methods to functions exported by the native CalcHelper.dll through P/Invoke. The
 * runtime loads the library on the first call and throws DllNotFoundException at that call if it
 * cannot be found.
 */
using System.Runtime.InteropServices;

namespace categories
{
    public static class CalcHelperDLL
    {
        /// <summary>
        /// Every DllImport below names this one library.
        /// </summary>
        const string CalcHelper_dll = "CalcHelper.dll";

        /// <summary>
        /// EntryPoint is given explicitly and must match the exported symbol character for
        /// character; no CallingConvention is set, so the platform default applies.
        /// </summary>
        [DllImport(CalcHelper_dll, EntryPoint = "CalcQ")]
        public static extern double CalcQ(double substance_H, double loading_m, double _Hparam, double height);

        [DllImport(CalcHelper_dll, EntryPoint = "Calc_gsum")]
        public static extern double Calc_gsum(double Square, double _Qsum, double _Hparam);

        /// <summary>
        /// The bool result uses default marshalling, a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport(CalcHelper_dll, EntryPoint = "Q_above_064gH_rcV1")]
        public static extern bool Q_above_064gH_rcV1(double _Qsum, double _Hparam, double _gsum);

        [DllImport(CalcHelper_dll, EntryPoint = "Q_above_064gH_rcV2")]
        public static extern bool Q_above_064gH_rcV2(double _Qsum, double _Hparam, double _gsum);

        [DllImport(CalcHelper_dll, EntryPoint = "Room_v")]
        public static extern double Room_v(double A_hour, double Length);

        [DllImport(CalcHelper_dll, EntryPoint = "Room_Ro")]
        public static extern double Room_Ro(double T);

        [DllImport(CalcHelper_dll, EntryPoint = "Room_Vsv")]
        public static extern double Room_Vsv(double Square, double Height);

        /// <summary>
        /// Arrays carry no length across the native boundary, so X_Length and Y_Length must be
        /// passed and must not exceed the arrays' real sizes.
        /// </summary>
        [DllImport(CalcHelper_dll, EntryPoint = "interpolateArray")]
        public static extern double interpolateArray(double[] X, int X_Length, double[] Y, int Y_Length, double x);

        [DllImport(CalcHelper_dll, EntryPoint = "interpolate")]
        public static extern double interpolate(double x, double x1, double x2, double y1, double y2);

        [DllImport(CalcHelper_dll, EntryPoint = "Calc_Kp")]
        public static extern double Calc_Kp(double Disp);

        [DllImport(CalcHelper_dll, EntryPoint = "Calc_mА22")]
        public static extern double Calc_mА22(double mroom, double alpha, double beta);

        [DllImport(CalcHelper_dll, EntryPoint = "Calc_mА23")]
        public static extern double Calc_mА23(double Gp, double Fp, double Tdusting, double alpha);
    }
}
