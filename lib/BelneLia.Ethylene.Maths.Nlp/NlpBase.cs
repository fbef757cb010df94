using System;

namespace BelneLia.Ethylene.Maths.Nlp
{
	/// <summary>
	/// Common base of <see cref="NlpVariable"/> and <see cref="NlpEquation"/>: a named item of an <see cref="NlpEquationSet"/>.
	/// </summary>
	public abstract class NlpBase
	{
		private string _name;

		internal NlpBase(NlpEquationSet equationSet, string name)
		{
			this.EquationSet = equationSet;
			this._name = name;
			this.Scale = 1;
		}

		/// <summary>The equation set that created this item.</summary>
		public NlpEquationSet EquationSet { get; private set; }

		/// <summary>The name; the dictionaries that hold the item find it under its new name after a rename.</summary>
		public string Name
		{
			get { return this._name; }
			set
			{
				if (value != this._name)
				{
					this._name = value;
					this.Renamed?.Invoke();
				}
			}
		}

		/// <summary>The owner's data (the equipment node that built the item).</summary>
		public object Tag { get; set; }

		/// <summary>Position in <see cref="NlpEquationSet.Variables"/> or <see cref="NlpEquationSet.Equations"/>, set by EndBuild.</summary>
		internal int Index;

		/// <summary>Scale factor set by <see cref="NlpEquationSet.SetScale"/> (1 until then).</summary>
		internal double Scale;

		internal event Action Renamed;
	}
}
