using System;
using System.Xml.XPath;
using System.Xml;
using System.Globalization;

namespace BelneLia.Ethylene.Downstream
{
	/// <summary>
	/// The basis for all keys - used to choose between different sets of datum values.
	/// </summary>
	public abstract class KeyBase
	{
		/// <summary>
		/// Read/write table key
		/// </summary>
		public string ReadWriteKey
		{
			get
			{
				return _readWriteKey;
			}
			set
			{
				_readWriteKey = value;
			}
		}
		/// <summary>Is the key in a save category</summary>
		/// <param name="options">Save options</param>
		public virtual bool IsInCategory(FlowsheetModel.SaveOptions options)
		{
			return options == FlowsheetModel.SaveOptions.All;
		}
		/// <summary>
		/// Load from the supplied navigator.
		/// </summary>
		/// <param name="reader">Xml data source</param>
		public virtual void Load(XPathNavigator reader)
		{
			if (reader != null)
			{
				string name = reader.GetAttribute("name", "");
				if (!String.IsNullOrEmpty(name))
					_name = name;
				name = reader.GetAttribute("created", "");
				if (!String.IsNullOrEmpty(name))
					_created = XmlConvert.ToDateTime(name, XmlDateTimeSerializationMode.RoundtripKind);
				else
					_created = DateTime.MinValue;
			}
		}

		/// <summary>
		/// Save to the given writer.
		/// </summary>
		/// <param name="writer">Xml data source</param>
		public virtual void Save(XmlWriter writer)
		{
			if (writer != null)
			{
				writer.WriteAttributeString("name", _name);
				writer.WriteAttributeString("created", XmlConvert.ToString(_created, XmlDateTimeSerializationMode.RoundtripKind));
			}
		}

		/// <summary>
		/// Name of key.
		/// </summary>
		public string Name
		{
			get {return _name;}
			set { _name = value; }
		}

		/// <summary>
		/// Name for tooltip.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return _name;
		}
		/// <summary>
		/// Simple compare
		/// </summary>
		/// <param name="key2">The second key</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException"><paramref name="key2"/> is a null reference</exception>
		public virtual int CompareTo(KeyBase key2)
		{
			if (key2 == null)
				throw new ArgumentNullException("key2");
			// Keys are compared by name using the current culture.
			return _name.CompareTo(key2.Name);
		}

		private string _name = "BaseKey";
		private DateTime _created = DateTime.Now;
		private string _readWriteKey;
	}

	/// <summary>
	/// A configuration key - used to differentiate between different configurations.
	/// </summary>
	public class ConfigKey : KeyBase
	{
		/// <summary> Construct new config key</summary>
		public ConfigKey()
		{
			this.Name = "Configuration";
		}
		/// <summary>Is the key in a save category</summary>
		/// <param name="options">Save options</param>
		public override bool IsInCategory(FlowsheetModel.SaveOptions options)
		{
			// Category membership is a flag test, so a key matches any options value that includes
			// Configuration.
			return (options & FlowsheetModel.SaveOptions.Configuration) != 0;
		}
	}

	/// <summary>
	/// A Design key - used to differentiate between different Designs.
	/// </summary>
	public class DesignKey : KeyBase
	{
		/// <summary> Construct new design key</summary>
		public DesignKey()
		{
			this.Name = "Design";
		}
		/// <summary>Is the key in a save category</summary>
		/// <param name="options">Save options</param>
		public override bool IsInCategory(FlowsheetModel.SaveOptions options)
		{
			return (options & FlowsheetModel.SaveOptions.Design) != 0;
		}
	}
	
	/// <summary>
	/// A Trend key - used to differentiate between different Trends.
	/// </summary>
	public class TrendKey : KeyBase
	{
		/// <summary> Construct new trend key</summary>
		public TrendKey()
		{
			this.Name = "Trend";
		}
	}
	
	/// <summary>
	/// A Scenario key - used to differentiate between different Scenarios.
	/// </summary>
	public class ScenarioKey : KeyBase
	{
		/// <summary> Construct new scenario key</summary>
		public ScenarioKey()
		{
			this.Name = "Scenario";
		}
	}
	
	/// <summary>
	/// A ScenarioEquations key - used to differentiate between different Equations.
	/// </summary>
	public class EquationKey : KeyBase
	{
		/// <summary> Construct new equation key</summary>
		public EquationKey()
		{
			this.Name = "Equations";
		}
	}
	
	/// <summary>
	/// A Solve key - used to differentiate between different Configurations.
	/// </summary>
	public class SolveKey : KeyBase
	{
		private DateTime _calculationTime;
		private KeyBase _basedOn;
		
		#region Properties
		/// <summary> Time when flowsheet was calculated. This is important when there are reconciliation errors.
		/// </summary>
		public DateTime CalculationTime
		{
			get { return _calculationTime; }
		}
		/// <summary>Is the key in a save category</summary>
		/// <param name="options">Save options</param>
		public override bool IsInCategory(FlowsheetModel.SaveOptions options)
		{
			return (options & FlowsheetModel.SaveOptions.Solve) != 0;
		}
		#endregion
		
		/// <summary>
		/// Parent calculations
		/// </summary>
		public KeyBase Parent
		{
			get { return _basedOn; }
		}
		
		/// <summary>
		/// First calculation
		/// </summary>
		public KeyBase Progenitor
		{
			get
			{
				KeyBase progenitor = _basedOn;
				SolveKey parent = progenitor as SolveKey;
				// This walks up through SolveKey parents and returns the first ancestor, which may
				// be a non-SolveKey. It returns null when there is no base key.
				while (parent != null && parent.Parent != null)
				{
					progenitor = parent.Parent;
					parent = progenitor as SolveKey;
				}
				return progenitor;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public SolveKey()
		{
		}

		/// <summary>
		/// Create an instance of the SolveKey class
		/// </summary>
		/// <param name="time">Time taken</param>
		/// <param name="basedOn">Configuration that was used to calculate the balances. Being part of the calculation, it forms a hierarchy of SolveKeys.</param>
		public SolveKey(DateTime time, KeyBase basedOn)
		{
			this._calculationTime = time;
			this._basedOn = basedOn;
			// The name is display text in the current culture and is rebuilt from the time on
			// load.
			this.Name = time.ToString("g", CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Load from the supplied navigator.
		/// </summary>
		/// <param name="reader">Data source</param>
		public override void Load(XPathNavigator reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");
			base.Load (reader);
			// The time attribute is required; a missing or bad value throws. The name set by
			// base.Load is replaced here.
			_calculationTime = XmlConvert.ToDateTime(reader.GetAttribute("time", ""), XmlDateTimeSerializationMode.Local);
			this.Name = _calculationTime.ToString("g", CultureInfo.CurrentCulture);
		}
		
		/// <summary>
		/// Save to the given writer.
		/// </summary>
		/// <param name="writer">Xml data target</param>
		public override void Save(XmlWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			base.Save (writer);
			writer.WriteAttributeString("time", XmlConvert.ToString(_calculationTime, XmlDateTimeSerializationMode.Local));
		}

		/// <summary>
		/// Simple compare
		/// </summary>
		/// <param name="key2">The second key</param>
		/// <returns></returns>
		public override int CompareTo(KeyBase key2)
		{
			SolveKey key = key2 as SolveKey;
			if (key != null)
				return _calculationTime.CompareTo(key.CalculationTime);
			else
				return base.CompareTo(key2);
		}
	}
}
