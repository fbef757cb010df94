using BelneLia.Ethylene.Maths.Nlp;

namespace BelneLia.Ethylene.Downstream
{
	/// <summary>
	/// Ties a solver variable to the datum (or callback) it comes from, so that Update can refresh
	/// the variable without rebuilding the equations.
	/// </summary>
	internal abstract class VariableLink
	{
		protected VariableLink(NlpVariable variable)
		{
			this.Variable = variable;
		}

		public NlpVariable Variable { get; private set; }

		/// <summary>
		/// Refreshes the variable from its source; true when its value or bounds changed.
		/// </summary>
		public abstract bool Update();

		/// <summary>
		/// Moves the default to value, and the bounds with it when the variable is pinned
		/// (minimum = maximum). A NaN value leaves the variable unchanged.
		/// </summary>
		protected bool SetValue(double value)
		{
			if (double.IsNaN(value) || value == this.Variable.Default)
			{
				return false;
			}

			if (this.Variable.Minimum == this.Variable.Maximum)
			{
				this.Variable.Minimum = this.Variable.Maximum = value;
			}

			this.Variable.Default = value;

			return true;
		}
	}
}
