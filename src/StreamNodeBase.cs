/*
 * Abstract base for product stream nodes, which end a flowsheet branch. These nodes do no
 * simulation of their own, and their calculated flow and composition datums are only outputs.
 * After a run, PostCheck scans every component's mass flow for negative values and reports each
 * one. The worst finding is combined into the result returned from the base check.
 */
using System.Globalization;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Downstream.Properties;
using BelneLia.Ethylene.Furnace;

namespace BelneLia.Ethylene.Downstream
{
	public abstract class StreamNodeBase : EquipmentNodeBase
	{
		protected StreamNodeBase(FlowsheetModel flowsheetModel)
			: this(flowsheetModel, "")
		{
		}

		protected StreamNodeBase(FlowsheetModel flowsheetModel, string name)
			: base(flowsheetModel)
		{
			// Without a name the node is named when it joins the flowsheet, with the prefix of its
			// own type.
			if (!string.IsNullOrEmpty(name))
				Name = name;
			// The description is always the constructor argument, even when that argument is empty
			// and no name is set.
			Description = name;
			DefaultNamePrefix = Resources.PrefixProduct;
			SetNumberStreams(0);
		}

		protected override void AddDatumsToCollection()
		{
			base.AddDatumsToCollection();
			// These datums are marked as outputs so that they are shown as results and not as
			// editable inputs.
			ParameterDatumSupport.SetDatumBehaviourType(CalculatedFeedFlowRateDatum, DatumBehaviour.Output);
			ParameterDatumSupport.SetDatumBehaviourType(CalculatedFullMassCompositionDatum, DatumBehaviour.Output);
			ParameterDatumSupport.SetDatumBehaviourType(CalculatedMassCompositionDatum, DatumBehaviour.Output);
		}

		internal override MessageType Simulate(EquipmentNodeErrorDelegate error)
		{
			// A product stream computes nothing; its values come from the equipment upstream of
			// it.
			return MessageType.None;
		}

		internal override MessageType PostCheck(EquipmentNodeErrorDelegate error)
		{
			bool negativeComposition = false;
			bool blockingNegativeComposition = false;
			MessageType result = base.PostCheck(error);
			MassFlowCollection calculatedCurrentFullMassComposition = CalculatedCurrentFullMassComposition;
			double calculatedCurrentFeedFlowRate = CalculatedCurrentFeedFlowRate;
			if (calculatedCurrentFullMassComposition != null)
			{
				for (int i = 0; i < calculatedCurrentFullMassComposition.Count; i++)
				{
					// The limit scales with the stream's flow rate. For example, with a limit of
					// -0.01 and a flow of 1000, a component at -15 falls below -10, so it is
					// reported with its share, -1.5 percent. Index i is matched to the same
					// position in the component list.
					if (IsSignificantly.LessThan(calculatedCurrentFullMassComposition[i], FlowsheetModel.PlantSettings.ProductComponentNegativeWarningLimit * calculatedCurrentFeedFlowRate, 1e-6, 1e-4))
					{
						error(MessageType.Warning, string.Format(CultureInfo.CurrentCulture, Resources.ProductComposition, ComponentList.SpyroList.Components[i].Component, 100.0 * calculatedCurrentFullMassComposition[i] / CalculatedCurrentFeedFlowRate), this);
						blockingNegativeComposition = true;
					}
					else if (IsSignificantly.LessThan(calculatedCurrentFullMassComposition[i], 0, 1e-4, 1e-4))
					{
						// A component that is negative but above the scaled limit only gives an
						// information message, and at most a warning overall.
						error(MessageType.Information, string.Format(CultureInfo.CurrentCulture, Resources.ProductComposition, ComponentList.SpyroList.Components[i].Component, 100.0 * calculatedCurrentFullMassComposition[i] / CalculatedCurrentFeedFlowRate), this);
						negativeComposition = true;
					}
				}
			}
			// A blocking finding overrides a plain negative one, so only one summary message is
			// sent: an error or a warning, not both.
			if (blockingNegativeComposition)
			{
				result = CombineErrors(result, MessageType.Error);
				error(MessageType.Error, Resources.ProductStreamHasSomeNegativeCompositions, this);
			}
			else if (negativeComposition)
			{
				result = CombineErrors(result, MessageType.Warning);
				error(MessageType.Warning, Resources.ProductStreamHasSomeNegativeCompositions, this);
			}
			return result;
		}
	}
}
