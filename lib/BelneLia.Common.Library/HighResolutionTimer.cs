using System.Diagnostics;

namespace BelneLia.Common.Library
{
	/// <summary>
	/// Times an interval with the system's high resolution counter.
	/// </summary>
	public class HighResolutionTimer
	{
		private readonly Stopwatch _stopwatch = new Stopwatch();

		public void Start()
		{
			_stopwatch.Restart();
		}

		/// <summary>
		/// Stops the timer and gives the seconds since Start.
		/// </summary>
		public double Stop()
		{
			_stopwatch.Stop();
			return _stopwatch.Elapsed.TotalSeconds;
		}
	}
}
