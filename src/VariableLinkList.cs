using System.Collections.Generic;
using BelneLia.Ethylene.Maths.Nlp;

namespace BelneLia.Ethylene.Downstream
{
	/// <summary>
	/// The variable links of an equation set; Contains and Remove take the variable.
	/// </summary>
	internal class VariableLinkList : List<VariableLink>
	{
		public bool Contains(NlpVariable variable)
		{
			return this.Exists(link => link.Variable == variable);
		}

		public void Remove(NlpVariable variable)
		{
			this.RemoveAll(link => link.Variable == variable);
		}
	}
}
