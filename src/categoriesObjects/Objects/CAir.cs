/*
 * Interpolates tabulated air properties over the range 0 to 70: conductivity in W/(m*K), and
 * kinematic viscosity listed in 1e-6 m²/s, hence the scaling.
 */
using System;
using static System.Math;
using telrara;

namespace categories.Objects
{
	class CAir
	{
		static public double lambda(double t)
		{  // W/(m*K);
			return Utils.interpolate(new double[] { 0, 10, 20, 30, 40, 50, 60, 70 }, new double[] { 0.0244, 0.0251, 0.0259, 0.0267, 0.0276, 0.0283, 0.0290, 0.0296 }, t);
		}

		static public double v(double t)
		{  // m²/s;
			return Utils.interpolate(new double[] { 0, 10, 20, 30, 40, 50, 60, 70 }, new double[] { 13.28, 14.16, 15.06, 16.00, 16.96, 17.95, 18.97, 20.02 }, t) * 1e-6;
		}
	}
}
