/*
 * Stands for a recycle stream inside the flowsheet that decides, on each branch pass, whether the
 * loop still needs closing. SimulateBranch compares the current full mass composition with a
 * snapshot kept from the previous pass. It sets NeedToClose when the largest relative change of
 * any component exceeds the plant's recycle convergence setting, and it simulates nothing past
 * itself. PreCheck adds an error when no downstream node is attached.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using BelneLia.Ethylene.Downstream.PropertyEditors;
using BelneLia.Ethylene.Downstream.Properties;
using BelneLia.Ethylene.Furnace;

namespace BelneLia.Ethylene.Downstream
{
  /// <summary>
  /// Node representing an internal recycle stream.
  /// </summary>
  public class InternalRecycleNode : InternalStreamNodeBase
  {
    private static bool _anyRecycleClosing;
    private MassFlowCollection _lastSolve;
    private int _iterationCount;
    private bool _allowSimulation;

    /// <summary>
    /// The icon shadow is built once per concrete type and reused from the cache by every later
    /// instance of that type.
    /// </summary>
    protected override void DrawingInit()
    {
      IconShadow shadow;
      if (!ClassIconShadowCache.TryGetValue(GetType(), out shadow))
      {
        shadow = new IconShadow(Resources.InternalRecycle);
        ClassIconShadowCache.Add(GetType(), shadow);
      }
      InitIconShadow(shadow);
    }

    public InternalRecycleNode(FlowsheetModel flowsheetModel)
      : base(flowsheetModel)
    {
      Description = Resources.InternalRecycleStreamName;
      DefaultNamePrefix = Resources.PrefixInternalRecycle;
    }

    protected override void InitDatumCollection()
    {
      Datums = DatumCollection.Create(this, "internalRecycle");
    }

    public override Control CreateControl(EditModes editMode)
    {
      InternalRecycleProperties control = new InternalRecycleProperties();
      control.SetEquipment(this);
      return control;
    }

    internal override MessageType PreCheck(EquipmentNodeErrorDelegate error)
    {
      MessageType status = base.PreCheck(error);
      if (null == _downstreamNode)
      {
        error(MessageType.Error, string.Format(CultureInfo.CurrentCulture, Resources.InternalStream1, Name), this);
        status = CombineErrors(MessageType.Error, status);
      }
      return status;
    }

    internal int IterationCount { get; set; }

    internal bool NeedToClose { get; private set; }

    internal override MessageType SimulateBranch(int simulationCount, EquipmentNodeErrorDelegate error)
    {
      // A higher pass count means a new simulation run, so the iteration count restarts.
      if (simulationCount > SimulationCount)
      {
        IterationCount = 0;
        SimulationCount = simulationCount;
      }
      MassFlowCollection current = CalculatedCurrentFullMassComposition;
      if (null == _lastSolve)
      {
        // The first pass has no earlier snapshot to compare with, so the loop is treated as still
        // open.
        NeedToClose = true;
        _lastSolve = new MassFlowCollection();
      }
      else
      {
        double delta = 0;
        for (int i = 0; i < current.Count; i += 1)
        {
          double a = current[i];
          double b = _lastSolve[i];
          // Symmetric relative change, for example a = 10 and b = 8 gives 2*2/18 ≈ 0.11;
          // double.Epsilon keeps the denominator above zero, so two zero flows give 0 rather than
          // NaN.
          delta = Math.Max(delta, 2 * Math.Abs(a - b) / (Math.Abs(a) + Math.Abs(b) + double.Epsilon));
        }
        NeedToClose = delta > FlowsheetModel.PlantSettings.CloseRecyclesConvergence;
      }
      // Taken after the comparison so that the next pass measures against this one.
      _lastSolve.CopyFrom(current);
      return MessageType.None;
    }
  }
}
