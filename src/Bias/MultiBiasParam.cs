/*
 * Groups several bias parameters under one code and exposes them as one target value. Reads, name
 * and units come from the first entry, while a write goes to every entry.
 */
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Downstream.Optimisation;

namespace BelneLia.Ethylene.Downstream.Bias
{
	class MultiBiasParam : BiasEditor.BiasParamList, ITargetValue
	{
		string _code;
		internal string Code {get {return _code;}}
		internal MultiBiasParam(string code)
		{
			_code = code;
		}

		public double GetValue () {return this[0].GetValue();}
		public void SetValue (double  value) {foreach (BiasEditor.BiasParam b in this) b.SetValue(value);}
		public string GetName () {return this[0].Function.Function;}
		public UnitSet GetUnits () {return this[0].GetUnits();}
	} 
}
