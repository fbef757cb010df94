using BelneLia.Ethylene.Maths.Nlp;

namespace BelneLia.Ethylene.Downstream
{
	/// <summary>
	/// The variable is one entry of a composition fraction list, in percent.
	/// </summary>
	internal class VariableToDoubleListLink : VariableLink
	{
		private readonly CompositionFractionListDatum _datum;
		private readonly int _index;

		public VariableToDoubleListLink(NlpVariable variable, CompositionFractionListDatum datum, int index)
			: base(variable)
		{
			this._datum = datum;
			this._index = index;
		}

		public override bool Update()
		{
			return this._datum != null && this._datum.CurrentList != null && this.SetValue(100 * this._datum.CurrentList[this._index]);
		}
	}
}
