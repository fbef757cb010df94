using System;

namespace BelneLia.ProcessTools.Maths
{
	/// <summary>
	/// Linear (Pearson) correlation of the (x, y) pairs added.
	/// </summary>
	public class Correlation
	{
		private int _count;
		private double _sumX;
		private double _sumY;
		private double _sumXX;
		private double _sumYY;
		private double _sumXY;

		public void Add(double x, double y)
		{
			_count++;
			_sumX += x;
			_sumY += y;
			_sumXX += x * x;
			_sumYY += y * y;
			_sumXY += x * y;
		}

		/// <summary>
		/// The correlation coefficient, from -1 to 1; NaN with fewer than two pairs or when either
		/// variable is constant.
		/// </summary>
		public double CorrelationCoefficient
		{
			get
			{
				double sxy = _count * _sumXY - _sumX * _sumY;
				double sxx = _count * _sumXX - _sumX * _sumX;
				double syy = _count * _sumYY - _sumY * _sumY;
				return sxy / Math.Sqrt(sxx * syy);
			}
		}
	}
}
