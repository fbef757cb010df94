/*
 * A contract for one adjustable value with a name and units, plus delegate types that take a
 * Targetter and return a bool.
 */
using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Downstream.Optimisation
{
	public interface ITargetValue
	{
		double GetValue ();
		void SetValue (double  value); 
		string GetName ();
		UnitSet GetUnits ();
	}

	public delegate bool CalculateGoals (Targetter optimiser);
	public delegate bool TargettingProgressDelegate (Targetter optimiser);
}
