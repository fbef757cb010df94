using BelneLia.Ethylene.Maths.Nlp;

namespace BelneLia.Ethylene.Downstream
{
	/// <summary>
	/// The variable takes the datum's current value plus an offset; an unknown datum leaves it as it is.
	/// </summary>
	internal class VariableToDoubleDatumLink : VariableLink
	{
		private readonly DoubleScalarDatum _datum;
		private readonly double _offset;

		public VariableToDoubleDatumLink(NlpVariable variable, DoubleScalarDatum datum, double offset)
			: base(variable)
		{
			this._datum = datum;
			this._offset = offset;
		}

		public override bool Update()
		{
			return this._datum != null && !this._datum.HasCurrentState(DatumState.Unknown) && this.SetValue(this._datum.CurrentValue + this._offset);
		}
	}
}
