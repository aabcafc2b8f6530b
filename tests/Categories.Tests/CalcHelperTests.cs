/*
 * Checks the native CalcHelper functions against hand-computed values. The functions covered are
 * fire load and specific load, the 0.64·g·H² criterion, room air values, dust formulas and linear
 * interpolation. Each test passes literal inputs to static functions, with no shared state.
 */
using categories;
using Xunit;

namespace Categories.Tests
{
    // CalcHelper.dll (src/CalcHelper) через объявления CalcHelperDLL; значения посчитаны вручную по СП 12.13130
    public class CalcHelperTests
    {
        [Fact]
        public void FireLoadAndSpecificLoad()
        {
            Assert.Equal(1380.0, CalcHelperDLL.CalcQ(13.8, 100.0, 2.0, 1.0), 9);     // Q = G·Qн
            Assert.Equal(69.0, CalcHelperDLL.Calc_gsum(20.0, 1380.0, 2.0), 9);      // g = Q/S
            Assert.Equal(138.0, CalcHelperDLL.Calc_gsum(5.0, 1380.0, 2.0), 9);      // S < 10 м² -> 10 м²
        }

        [Fact]
        public void Criterion064gH2()
        {
            // 0,64·2200·1² = 1408; 0,64·1400·2² = 3584; равенство выполняет условие
            Assert.True(CalcHelperDLL.Q_above_064gH_rcV1(1408.0, 1.0, 1500.0));
            // An input 0.1 below the product must fail, so these pairs pin the threshold exactly.
            Assert.False(CalcHelperDLL.Q_above_064gH_rcV1(1407.9, 1.0, 1500.0));
            Assert.True(CalcHelperDLL.Q_above_064gH_rcV2(3584.0, 2.0, 500.0));
            Assert.False(CalcHelperDLL.Q_above_064gH_rcV2(3583.9, 2.0, 500.0));
        }

        [Fact]
        public void RoomAirValues()
        {
            Assert.Equal(0.1, CalcHelperDLL.Room_v(9.0, 40.0), 12);                 // 9/3600·40
            Assert.Equal(1.29389, CalcHelperDLL.Room_Ro(0.0), 5);                   // 29/22,413
            Assert.Equal(1.05721, CalcHelperDLL.Room_Ro(61.0), 5);                  // 29/(22,413·1,22387)
            Assert.Equal(160.0, CalcHelperDLL.Room_Vsv(50.0, 4.0), 9);              // 0,8·50·4
        }

        [Fact]
        public void DustFormulas()
        {
            // Kp switches from 1 to 0.5 at exactly 350, so 349.9 and 350 bracket that switch.
            Assert.Equal(1.0, CalcHelperDLL.Calc_Kp(349.9));
            Assert.Equal(0.5, CalcHelperDLL.Calc_Kp(350.0));
            // The 0.2 argument enters both dust formulas as 1 − 0.2 = 0.8.
            Assert.Equal(40.0, CalcHelperDLL.Calc_mА22(100.0, 0.2, 0.5), 9);        // 100·0,8·0,5
            Assert.Equal(40.0, CalcHelperDLL.Calc_mА23(0.01, 50.0, 100.0, 0.2), 9); // 0,01·50·100·0,8
        }

        [Fact]
        public void Interpolation()
        {
            double[] t = { 0, 10, 20, 30, 40, 50, 60, 70 };
            double[] l = { 0.0244, 0.0251, 0.0259, 0.0267, 0.0276, 0.0283, 0.0290, 0.0296 };
            // 25 lies midway between 20 and 30, so the result is (0.0259 + 0.0267)/2 = 0.0263.
            Assert.Equal(0.0263, CalcHelperDLL.interpolateArray(t, t.Length, l, l.Length, 25.0), 12);
            // Arguments outside 0…70 return the end values unchanged instead of being
            // extrapolated.
            Assert.Equal(0.0244, CalcHelperDLL.interpolateArray(t, t.Length, l, l.Length, -5.0));
            Assert.Equal(0.0296, CalcHelperDLL.interpolateArray(t, t.Length, l, l.Length, 80.0));
            // 45 is halfway from 40 to 50, so the result is 3.2 + 0.5·(3.8 − 3.2) = 3.5.
            Assert.Equal(3.5, CalcHelperDLL.interpolate(45.0, 40.0, 50.0, 3.2, 3.8), 12);
        }
    }
}
