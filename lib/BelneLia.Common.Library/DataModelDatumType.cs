namespace BelneLia.Common.Library
{
	/// <summary>
	/// What a data model datum holds, which decides how its options give its units: None and Plain
	/// have no units; UnitSet, Existing and DoubleWithUnits take a unit set id (or
	/// "method,first id,second id") from the options; Double is a plain number; Enum is an index
	/// into the options.
	/// </summary>
	public enum DataModelDatumType
	{
		None,
		UnitSet,
		Plain,
		Existing,
		Double,
		DoubleWithUnits,
		Enum
	}
}
