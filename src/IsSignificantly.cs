using System;

namespace BelneLia.Ethylene.Downstream
{
	/// <summary>
	/// Comparison functions tailored to compare floats.
	/// </summary>
	public static class IsSignificantly
	{
		/// <summary>
		/// These defaults apply to both tolerances: relative to |limit|, with an absolute floor.
		/// </summary>
		private static double _relativeTolerance = 0.0001;
		private static double _absoluteTolerance = 0.0001;

		/// <summary>
		/// Test whether the supplied value is greater than the supplied limit, using the default tolerances.
		/// </summary>
		public static bool GreaterThan(double value, double limit)
		{
			return GreaterThan(value, limit, _relativeTolerance, _absoluteTolerance);
		}

		/// <summary>
		/// Test whether the supplied value is greater than the supplied limit.
		/// </summary>
		public static bool GreaterThan(double value, double limit, double relativeTolerance)
		{
			return GreaterThan(value, limit, relativeTolerance, _absoluteTolerance);
		}

		/// <summary>
		/// Test whether the supplied value is greater than the supplied limit.
		/// </summary>
		public static bool GreaterThan(double value, double limit, double relativeTolerance, double absoluteTolerance)
		{
			// The margin is the larger of the relative and absolute tolerances. For limit 100 the
			// margin is 0.01, so 100.01 is not greater but 100.02 is. For limit 0.5 the absolute
			// 0.0001 applies.
			return (value > (limit + Math.Max(Math.Abs(limit) * relativeTolerance, absoluteTolerance)));
		}

		/// <summary>
		/// Test whether the supplied value is less than the supplied limit, using the default tolerances.
		/// </summary>
		public static bool LessThan(double value, double limit)
		{
			return LessThan(value, limit, _relativeTolerance, _absoluteTolerance);
		}

		/// <summary>
		/// Test whether the supplied value is less than than the supplied limit.
		/// </summary>
		public static bool LessThan(double value, double limit, double relativeTolerance)
		{
			return LessThan(value, limit, relativeTolerance, _absoluteTolerance);
		}

		/// <summary>
		/// Test whether the supplied value is less than the supplied limit.
		/// </summary>
		public static bool LessThan(double value, double limit, double relativeTolerance, double absoluteTolerance)
		{
			return (value < (limit - Math.Max(Math.Abs(limit) * relativeTolerance, absoluteTolerance)));
		}

		/// <summary>
		/// Test whether the supplied value is different to the supplied limit, using the default tolerances.
		/// </summary>
		public static bool Different(double value, double limit)
		{
			return Different(value, limit, _relativeTolerance, _absoluteTolerance);
		}

		/// <summary>
		/// Test whether the supplied value is different to the supplied limit.
		/// </summary>
		public static bool Different(double value, double limit, double relativeTolerance)
		{
			return Different(value, limit, relativeTolerance, _absoluteTolerance);
		}

		/// <summary>
		/// Test whether the supplied value is different to the supplied limit.
		/// </summary>
		public static bool Different(double value, double limit, double relativeTolerance, double absoluteTolerance)
		{
			double diff = Math.Max(Math.Abs(limit) * relativeTolerance, absoluteTolerance);
			// When either value is NaN, both comparisons are false, so the result is false.
			return ((value < (limit - diff)) || (value > (limit + diff)));
		}
	}
}
