using System;

namespace BelneLia.Ethylene.Furnace
{
	/// <summary>
	/// Feed manifold calculation: divides the feed streams between the furnaces. Arrays are indexed
	/// by furnace and by stream ([furnace, stream] for the manifold).
	/// </summary>
	public class ManifoldCalc
	{
		/// <summary>
		/// How the allocation is calculated.
		/// </summary>
		public enum LPType
		{
			/// <summary>Furnace line-up: each furnace takes its requested flow, split by its normalised fractions.</summary>
			NoLP,
			/// <summary>Stream line-up: the allocation is solved within the stream and furnace limits.</summary>
			ExtendedLP,
			/// <summary>As ExtendedLP, and furnaces of one load balance group take equal flows.</summary>
			ExtendedLP_LoadBalance
		}

		private readonly double[] _inputFurnaceFlow;
		private readonly double[] _inputFurnaceMaximumFlow;
		private readonly double[] _inputFurnaceMinimumFlow;
		private readonly int[] _inputFurnaceLoadBalanceGroup;
		private readonly double[] _inputStreamFlow;
		private readonly double[] _inputStreamMaximumFlow;
		private readonly double[] _inputStreamMinimumFlow;
		private readonly double[,] _inputManifold;
		private readonly bool[,] _inputManifoldLocks;
		private readonly double[] _outputStreamFlow;
		private readonly double[,] _outputManifoldFlows;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="furnaceCount">Number of furnaces</param>
		/// <param name="streamCount">Number of feed streams</param>
		protected ManifoldCalc(int furnaceCount, int streamCount)
		{
			this._inputFurnaceFlow = new double[furnaceCount];
			this._inputFurnaceMaximumFlow = new double[furnaceCount];
			this._inputFurnaceMinimumFlow = new double[furnaceCount];
			this._inputFurnaceLoadBalanceGroup = new int[furnaceCount];
			this._inputStreamFlow = new double[streamCount];
			this._inputStreamMaximumFlow = new double[streamCount];
			this._inputStreamMinimumFlow = new double[streamCount];
			this._inputManifold = new double[furnaceCount, streamCount];
			this._inputManifoldLocks = new bool[furnaceCount, streamCount];
			this._outputStreamFlow = new double[streamCount];
			this._outputManifoldFlows = new double[furnaceCount, streamCount];
		}

		/// <summary>Writes the problem and its results to the log when set.</summary>
		public bool Debug { get; set; }

		/// <summary>Requested feed flow of each furnace (zero when it is not running).</summary>
		public double[] InputFurnaceFlow
		{
			get { return this._inputFurnaceFlow; }
		}

		/// <summary>Maximum feed flow of each furnace.</summary>
		public double[] InputFurnaceMaximumFlow
		{
			get { return this._inputFurnaceMaximumFlow; }
		}

		/// <summary>Minimum feed flow of each furnace.</summary>
		public double[] InputFurnaceMinimumFlow
		{
			get { return this._inputFurnaceMinimumFlow; }
		}

		/// <summary>Load balance group of each furnace; 0 means balanced alone.</summary>
		public int[] InputFurnaceLoadBalanceGroup
		{
			get { return this._inputFurnaceLoadBalanceGroup; }
		}

		/// <summary>Flow of each stream.</summary>
		public double[] InputStreamFlow
		{
			get { return this._inputStreamFlow; }
		}

		/// <summary>Maximum flow of each stream.</summary>
		public double[] InputStreamMaximumFlow
		{
			get { return this._inputStreamMaximumFlow; }
		}

		/// <summary>Minimum flow of each stream.</summary>
		public double[] InputStreamMinimumFlow
		{
			get { return this._inputStreamMinimumFlow; }
		}

		/// <summary>Normalised manifold fractions [furnace, stream]: per furnace for a furnace line-up, per stream for a stream line-up.</summary>
		public double[,] InputManifold
		{
			get { return this._inputManifold; }
		}

		/// <summary>Fractions that the calculation must keep [furnace, stream].</summary>
		public bool[,] InputManifoldLocks
		{
			get { return this._inputManifoldLocks; }
		}

		/// <summary>Calculated flow of each stream.</summary>
		public double[] OutputStreamFlow
		{
			get { return this._outputStreamFlow; }
		}

		/// <summary>Calculated flow of each stream to each furnace [furnace, stream].</summary>
		public double[,] OutputManifoldFlows
		{
			get { return this._outputManifoldFlows; }
		}

		/// <summary>
		/// Furnace line-up: each furnace's requested flow split by its fractions; each stream's flow
		/// is the sum of its flows to the furnaces.
		/// </summary>
		protected void CalculateNoLP()
		{
			Array.Clear(this._outputStreamFlow, 0, this._outputStreamFlow.Length);

			for (int furnaceIndex = 0; furnaceIndex < this._inputFurnaceFlow.Length; ++furnaceIndex)
			{
				for (int streamIndex = 0; streamIndex < this._outputStreamFlow.Length; ++streamIndex)
				{
					double flow = this._inputFurnaceFlow[furnaceIndex] * this._inputManifold[furnaceIndex, streamIndex];

					this._outputManifoldFlows[furnaceIndex, streamIndex] = flow;
					this._outputStreamFlow[streamIndex] += flow;
				}
			}
		}
	}
}
