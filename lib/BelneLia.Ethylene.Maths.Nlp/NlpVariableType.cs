namespace BelneLia.Ethylene.Maths.Nlp
{
	/// <summary>
	/// The role of a variable. Its bounds hold whatever the type; Input and CLP mark the columns that
	/// a planning model (PIMS) sets or chooses.
	/// </summary>
	public enum NlpVariableType
	{
		/// <summary>An ordinary variable (the default).</summary>
		Hard,
		/// <summary>An input variable released by the build for the solver to move within its bounds.</summary>
		Free,
		/// <summary>A value the planning model supplies.</summary>
		Input,
		/// <summary>A value the planning model's LP chooses.</summary>
		CLP
	}
}
