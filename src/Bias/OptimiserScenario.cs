/*
 * Tree nodes that wrap optimiser data items, so that a scalar, or one component of a composition
 * vector, can be shown, read and written. Each node works either on the current value or on the
 * value stored under an OptimiserKey. OptimiserKey wraps a KeyBase and shows its name in brackets.
 * The abstract base builds the node text from a prefix, the datum name and the equipment name.
 * GetDisplay turns a keyed value into display units and formats it.
 */
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Downstream.Optimisation;
using System.Windows.Forms;
using System.Globalization;

namespace BelneLia.Ethylene.Downstream.Bias
{
	class OptimiserKey : ScenarioKey
	{
		public	KeyBase		_basedOn;
		public OptimiserKey(KeyBase basedOn)
		{
			_basedOn = basedOn;
		}
		/// <summary>
		/// For example, a KeyBase named Case1 gives "[Case1]".
		/// </summary>
		public override string ToString ()
		{
			return "[" + _basedOn.Name + "]" ;
		}
	}

	abstract class OptimiserBaseTreeNode : TreeNode, ITargetValue
	{
		private BaseParameterDatum _datum;
		private string _prefix;

		public abstract UnitSet GetUnits ();
		internal abstract UnitSet GetUnits (OptimiserKey key);

		public abstract double GetValue (); 
		internal abstract double GetValue (OptimiserKey key); 

		public abstract void SetValue (double  value); 
		internal abstract void SetValue (OptimiserKey key, double  value); 

		/// <summary>
		/// The node text is prefix, datum name, " : " and equipment name. A scalar datum Flow on
		/// node F1 gives "Flow : F1". A vector node adds its component prefix in front, as in "C2H4
		/// : Flow : F1".
		/// </summary>
		public OptimiserBaseTreeNode(BaseParameterDatum datum, string prefix) : base(prefix + datum.Name + " : " + datum.Node.Name)
		{
			_datum = datum;
			_prefix = prefix;
		}

		public override string ToString ()
		{
			return Text;
		}

		public string GetName ()
		{
			return ToString ();
		}

		internal string GetDisplay (OptimiserKey key)
		{
			// Units come from the key, so a scenario stored in other units is shown with its own
			// conversion.
			UnitSet		units = GetUnits (key);
			double		val   = (double) GetValue (key);

			if (units != null)
				val = units.Display.External (val);

			// "G4" keeps at most four significant figures in the current culture's format, so
			// 1234.567 is shown as "1235".
			return val.ToString ("G4", CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Uses the current units, not the units stored under any key.
		/// </summary>
		internal UnitSet Units {get {return GetUnits ();}}
		internal string EquipmentName {get {return _datum.Node.Name;}}
		/// <summary>
		/// Holds the component prefix for vector nodes but leaves out the equipment name.
		/// </summary>
		internal string DatumName {get {return _prefix + _datum.Name;}}
	}



	class OptimiserScalarTreeNode : OptimiserBaseTreeNode
	{
		DoubleScalarDatum _dsd;
		public OptimiserScalarTreeNode(DoubleScalarDatum datum) : base (datum, "")
		{
			_dsd = datum;
		}

		public override double GetValue ()
		{
			return _dsd.CurrentValue;
		}
		internal override double GetValue (OptimiserKey key)
		{
			return _dsd.GetKeyValue(key) ;
		}

		public override void SetValue (double  value)
		{
			_dsd.CurrentValue = value;
		}
		internal override void SetValue (OptimiserKey key, double  value)
		{
			_dsd.SetKeyValue (key, value);
		}


		public override UnitSet GetUnits ()
		{
			return _dsd.CurrentUnits;
		}
		internal override UnitSet GetUnits (OptimiserKey key)
		{
			return _dsd.GetKeyUnits (key);
		}
	}


	class OptimiserVectorTreeNode : OptimiserBaseTreeNode
	{
		MassFlowCompositionDatum _mfcd;
		int _index;

		/// <summary>
		/// The index picks both the component name and the element of the value lists, so it must
		/// be valid for both.
		/// </summary>
		public OptimiserVectorTreeNode(MassFlowCompositionDatum datum, int index) : base (datum, CompositionDataCollection.Components[index].ShortName + " : ")
		{
			_mfcd = datum;
			_index = index;
		}

		public override double GetValue ()
		{
			return _mfcd.CurrentValue[_index];
		}
		internal override double GetValue (OptimiserKey key)
		{
			// The element of the keyed list is written in place, so the change reaches the
			// scenario only through that stored list.
			return _mfcd.GetKeyValue (key)[_index];
		}

		public override void SetValue (double  value)
		{
			// Writes into the list that CurrentValue returns, element by element, rather than
			// assigning a new list.
			_mfcd.CurrentValue[_index] = value;
		}
		internal override void SetValue (OptimiserKey key, double  value)
		{
			_mfcd.GetKeyValue (key)[_index] = value;
		}

		public override UnitSet GetUnits ()
		{
			return _mfcd.CurrentUnits;
		}
		internal override UnitSet GetUnits (OptimiserKey key)
		{
			return _mfcd.GetKeyUnits (key);
		}
	}

}
