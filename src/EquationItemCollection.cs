/*
 * Names a list of NLP items as its own collection type, adding no members.
 */
#region Using Directives

using System.Collections.Generic;
using BelneLia.Ethylene.Maths.Nlp;

#endregion

namespace BelneLia.Ethylene.Downstream
{
    public class EquationItemCollection : List<NlpBase>
    {
    }
}
