using System;
using BelneLia.Ethylene.Maths.Nlp;

namespace BelneLia.Ethylene.Downstream
{
	/// <summary>
	/// The variable's bounds take the current values of a minimum and a maximum datum plus an
	/// offset; an unknown datum leaves its bound as it is. The default is kept within the bounds.
	/// </summary>
	internal class VariableToMinMaxDatumLink : VariableLink
	{
		private readonly DoubleScalarDatum _minimum;
		private readonly DoubleScalarDatum _maximum;
		private readonly double _offset;

		public VariableToMinMaxDatumLink(NlpVariable variable, DoubleScalarDatum minimum, DoubleScalarDatum maximum, double offset)
			: base(variable)
		{
			this._minimum = minimum;
			this._maximum = maximum;
			this._offset = offset;
		}

		public override bool Update()
		{
			double minimum = VariableToMinMaxDatumLink.Value(this._minimum, this.Variable.Minimum - this._offset) + this._offset;
			double maximum = VariableToMinMaxDatumLink.Value(this._maximum, this.Variable.Maximum - this._offset) + this._offset;

			if (minimum == this.Variable.Minimum && maximum == this.Variable.Maximum)
			{
				return false;
			}

			this.Variable.Minimum = minimum;
			this.Variable.Maximum = maximum;
			this.Variable.Default = Math.Max(minimum, Math.Min(maximum, this.Variable.Default));

			return true;
		}

		private static double Value(DoubleScalarDatum datum, double otherwise)
		{
			return datum == null || datum.HasCurrentState(DatumState.Unknown) || double.IsNaN(datum.CurrentValue) ? otherwise : datum.CurrentValue;
		}
	}
}
