using System;

namespace BelneLia.ProcessTools.Maths
{
	/// <summary>
	/// A variable of a <see cref="Target"/> optimisation.
	/// </summary>
	public class TargetVariable
	{
		/// <summary>
		/// Constructor: the variable starts at the point of its range nearest zero.
		/// </summary>
		public TargetVariable(double minimum, double maximum)
		{
			this.Minimum = minimum;
			this.Maximum = maximum;
			this.Initial = this.Final = Math.Max(Math.Min(minimum, maximum), Math.Min(Math.Max(minimum, maximum), 0.0));
		}

		/// <summary>Lower bound</summary>
		public double Minimum { get; set; }
		/// <summary>Upper bound</summary>
		public double Maximum { get; set; }
		/// <summary>Value at the start of the last run</summary>
		public double Initial { get; set; }
		/// <summary>Best value found (the starting value before a run)</summary>
		public double Final { get; set; }
		/// <summary>Caller's object</summary>
		public object Tag { get; set; }
	}
}
