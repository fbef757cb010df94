using BelneLia.Ethylene.Furnace;
using BelneLia.Ethylene.Downstream.Properties;

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// The placeholder that "insert upstream" puts in front of a node. It passes its feed through
    /// unchanged to its one outlet and is reported as unassigned until it is replaced.
    /// </summary>
    public class ToDo2Node : NullNodeBase
    {
        public ToDo2Node(FlowsheetModel flowsheetModel)
            : base(flowsheetModel)
        {
            Description = Resources.ToBeReplaced;
            DefaultNamePrefix = Resources.PrefixToBeReplaced;
        }

        internal override MessageType PreCheck(EquipmentNodeErrorDelegate error)
        {
            error(MessageType.Error, Resources.ToBeReplaced, this);
            return CombineErrors(MessageType.Error, base.PreCheck(error));
        }
    }
}
