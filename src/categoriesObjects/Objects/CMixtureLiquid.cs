/*
 * Defines a liquid mixture substance. It adds nothing to the liquid base beyond the IMixtureVapor
 * marker and its type name as the default name, and its full constructor forwards all twelve
 * values unchanged.
 */
using LaTeX;
using telrara.Buses;
using telrara.Objects;
using categories.BaseClasses;
using telrara.Objects.Properties;
using categories.Properties;

namespace categories.Objects
{
	 public class CMixtureLiquid : CLiquid, IMixtureVapor
	 {
		 public CMixtureLiquid()
		 {
		 }

		 /// <summary>
		 /// Arguments pass through to the liquid base in their declared order, including the three
		 /// Antoine coefficients.
		 /// </summary>
		 public CMixtureLiquid(string name, double lowerHeatingValue, double criticalDensityOfTheIncidentRadiantFlux,
			 double massBurningRate, double molarMass, double nkpr, double flashPoint, double boilingPoint,
			 double liquidDensity, double antoineA, double antoineB, double antoineCa) : base(name, lowerHeatingValue,
			 criticalDensityOfTheIncidentRadiantFlux, massBurningRate, molarMass, nkpr, flashPoint, boilingPoint,
			 liquidDensity, antoineA, antoineB, antoineCa)
		 {
		 }

		 public override string getDefaultName()
		 {
			 return "CMixtureLiquid";
		 }
	 }
}
