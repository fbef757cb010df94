

/*
 * A delegate type taking an NLP variable and caller data and returning a bool.
 */
namespace BelneLia.Ethylene.Downstream
{
	internal delegate bool VariableToCallbackLinkDelegate (BelneLia.Ethylene.Maths.Nlp.NlpVariable variable, object data);
}
