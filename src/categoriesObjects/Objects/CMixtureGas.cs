/*
 * Defines a gas mixture substance. It adds nothing to the gas base beyond the IMixtureVapor marker
 * and its type name as the default name, and its full constructor forwards every argument
 * unchanged.
 */
using LaTeX;
using telrara.Buses;
using telrara.Objects;
using telrara.Objects.Properties;
using categories.BaseClasses;
using categories.Properties;

namespace categories.Objects
{
	 public class CMixtureGas : CGas, IMixtureVapor
	 {
		 public CMixtureGas()
		 {
		 }

		 /// <summary>
		 /// All eight values go straight to the gas base, in the same order.
		 /// </summary>
		 public CMixtureGas(string name, double lowerHeatingValue, double criticalDensityOfTheIncidentRadiantFlux,
			 double molarMass, double nkpr, double liquefiedBoilingPoint, double liquefiedDensity,
			 double molarHeatOfVaporization) : base(name, lowerHeatingValue, criticalDensityOfTheIncidentRadiantFlux,
			 molarMass, nkpr, liquefiedBoilingPoint, liquefiedDensity, molarHeatOfVaporization)
		 {
		 }

		 public override string getDefaultName()
		 {
			 return "CMixtureGas";
		 }
	 }
}
