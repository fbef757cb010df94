namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    /// <summary>
    /// Editor of a yield node: its design datums (the yields and their scaling) in a datum grid.
    /// </summary>
    public class YieldProperties : StreamNodeProperties
    {
    }
}
