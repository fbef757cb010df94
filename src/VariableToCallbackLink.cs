using BelneLia.Ethylene.Maths.Nlp;

namespace BelneLia.Ethylene.Downstream
{
	/// <summary>
	/// The callback refreshes the variable itself and says whether it changed it.
	/// </summary>
	internal class VariableToCallbackLink : VariableLink
	{
		private readonly VariableToCallbackLinkDelegate _callback;
		private readonly object _data;

		public VariableToCallbackLink(NlpVariable variable, VariableToCallbackLinkDelegate callback, object data)
			: base(variable)
		{
			this._callback = callback;
			this._data = data;
		}

		public override bool Update()
		{
			return this._callback(this.Variable, this._data);
		}
	}
}
