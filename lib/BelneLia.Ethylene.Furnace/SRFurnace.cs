namespace BelneLia.Ethylene.Furnace
{
	/// <summary>
	/// A furnace of a furnace bank. Values are in internal units.
	/// </summary>
	public class SRFurnace
	{
		internal SRFurnace(FurnaceBank furnaceBank, string name, FurnaceType type)
		{
			FurnaceBank = furnaceBank;
			Name = name;
			Type = type;
		}

		public FurnaceBank FurnaceBank { get; private set; }

		public string Name { get; private set; }

		public string Description { get; internal set; }

		public FurnaceType Type { get; private set; }

		public string TypeName
		{
			get { return Type.Name; }
		}

		public int NumberOfCoils { get; internal set; }

		/// <summary>Tube metal temperature limit.</summary>
		public double MaxTmt { get; internal set; }

		public double MinFiredDuty { get; internal set; }

		public double MaxFiredDuty { get; internal set; }

		/// <summary>Absorbed duty / fired duty.</summary>
		public double FiringEfficiency { get; internal set; }

		/// <summary>The regression set of the furnace's type used when a line-up names none.</summary>
		public string DefaultRegressionName { get; internal set; }

		/// <summary>Name of the group of furnaces that the host planning program treats as alike.</summary>
		public string Equivalence { get; internal set; }
	}

	/// <summary>
	/// The operating state of a furnace; only the start- and end-of-run states are running.
	/// </summary>
	public enum FurnaceState
	{
		StartOfRun,
		EndOfRun,
		Off
	}

	/// <summary>
	/// Whether the correlated yields of the key components are kept when the yields are
	/// normalised.
	/// </summary>
	public enum KeyComponentProtection
	{
		Protected,
		Unprotected
	}
}
