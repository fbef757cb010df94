/*
 * Stands for an internal stream that passes branch simulation straight through to its downstream
 * node. PreCheck adds an error when no downstream node is attached. SimulateBranch forwards the
 * run to that node and returns its status, or returns None when there is no such node.
 */
using System.Globalization;
using BelneLia.Ethylene.Downstream.Properties;
using BelneLia.Ethylene.Furnace;

namespace BelneLia.Ethylene.Downstream
{
  /// <summary>
  /// Node representing an internal stream.
  /// </summary>
  public class InternalStreamNode : InternalStreamNodeBase
  {
    protected override void DrawingInit()
    {
      IconShadow shadow;
      if (!ClassIconShadowCache.TryGetValue(GetType(), out shadow))
      {
        shadow = new IconShadow(Resources.InternalStream);
        ClassIconShadowCache.Add(GetType(), shadow);
      }
      InitIconShadow(shadow);
    }

    public InternalStreamNode(FlowsheetModel flowsheetModel) : base(flowsheetModel)
    {
      DefaultNamePrefix = Resources.PrefixInternalStream;
      Description = Resources.InternalStreamName;
    }

    protected override void InitDatumCollection()
    {
      Datums = DatumCollection.Create(this, "internalStream");
    }

    internal override MessageType PreCheck(EquipmentNodeErrorDelegate error)
    {
      MessageType status = base.PreCheck(error);
      if (null == _downstreamNode)
      {
        error(MessageType.Error, string.Format(CultureInfo.CurrentCulture, Resources.InternalStream1, Name), this);
        status = CombineErrors(status, MessageType.Error);
      }
      return status;
    }

    internal override MessageType SimulateBranch(int simulationCount, EquipmentNodeErrorDelegate error)
    {
      // The stored pass count only rises: a call with 3 after 5 leaves it at 5, and 5 is what
      // reaches the downstream node.
      if (simulationCount > SimulationCount)
      {
        SimulationCount = simulationCount;
      }
      if (_downstreamNode != null)
      {
        return _downstreamNode.SimulateBranch(SimulationCount, error);
      }
      return MessageType.None;
    }
  }
}
