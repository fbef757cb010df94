/*
 * Represents the stream that enters a downstream equipment node and gives it a displayable name.
 * It does not hold flow data of its own: it reuses the downstream node's calculated flow-rate and
 * mass-composition datums, so both nodes show the same values. The stream stays unnamed when the
 * downstream node is missing or is a stream, recycle or to-do node. Otherwise it builds a name
 * from the prefix, a two-digit depth number and a free letter.
 */
using System.Globalization;

namespace BelneLia.Ethylene.Downstream
{
	public class EquipmentFeedNode : InternalStreamNodeBase
	{
		public EquipmentFeedNode(FlowsheetModel flowsheetModel, EquipmentNodeBase downstreamNode)
			: base(flowsheetModel)
		{
			// The field is set before the datums are added because AddDatumsToCollection reads it;
			// while it is null, the shared datums are skipped.
			_downstreamNode = downstreamNode;
			DefaultNamePrefix = "S";
			AddDatumsToCollection();
		}

		public override string Name
		{
			get
			{
				// Same test as in NameCanBeBlank and GetValidNodeName: these downstream kinds get
				// no feed-stream name, so the stored name is hidden and a blank name is accepted.
				if (DownstreamNode == null || DownstreamNode is StreamNodeBase || DownstreamNode is RecycleNode || DownstreamNode is ToDoNode)
				{
					return string.Empty;
				}
				return base.Name;
			}
			set
			{
				base.Name = value;
			}
		}

		protected override bool NameCanBeBlank
		{
			get
			{
				if (DownstreamNode == null || DownstreamNode is StreamNodeBase || DownstreamNode is RecycleNode || DownstreamNode is ToDoNode)
				{
					return true;
				}
				return false;
			}
		}

		protected override void InitDatumCollection()
		{
			Datums = DatumCollection.Create(this, "internalStream");
		}

		protected override void AddDatumsToCollection()
		{
			if (_downstreamNode != null)
			{
				// These are the downstream node's own datum objects, not new ones, so values
				// calculated for that node appear on this stream too.
				CalculatedFeedFlowRateDatum = _downstreamNode.CalculatedFeedFlowRateDatum;
				CalculatedMassCompositionDatum = _downstreamNode.CalculatedMassCompositionDatum;
				Datums.AddDatum(CalculatedFeedFlowRateDatum);
				Datums.AddDatum(CalculatedMassCompositionDatum);
			}
		}

		public override EquipmentFeedNode EquipmentFeedStream
		{
			get
			{
				// A feed stream has no feed stream of its own, so the getter returns null and
				// assignments are ignored.
				return null;
			}
			set
			{
			}
		}

		public override string GetValidNodeName()
		{
			if (!string.IsNullOrEmpty(Name) && !EquipmentNodeDataSupport.IsDuplicateName(this))
			{
				return Name;
			}
			// The number starts at 3 and grows by one for each Upstream link above the downstream
			// node, stopping at 100. For example, a chain of two upstream links gives 5, so the
			// base becomes "S05".
			int num = 3;
			string name = DefaultNamePrefix;
			if (DownstreamNode == null || DownstreamNode is StreamNodeBase || DownstreamNode is RecycleNode || DownstreamNode is ToDoNode)
			{
				return string.Empty;
			}
			for (EquipmentNodeBase downstreamNode = DownstreamNode; downstreamNode.Upstream != null && num < 100; downstreamNode = downstreamNode.Upstream)
			{
				num++;
			}
			name += num.ToString("D2", CultureInfo.CurrentCulture);
			string text = null;
			bool flag;
			// Each letter from A to Z is tried in turn. A candidate is rejected if any node other
			// than the downstream one already uses it as a name or feed-stream name, or if the
			// flowsheet lists it among external names.
			EquipmentNodeCollection equipmentNodeCollection = EquipmentNodeDataSupport.BuildNodeList(typeof(EquipmentNodeBase), DownstreamNode, false);
			string text2 = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
			for (int i = 0; i < text2.Length; i++)
			{
				char value = text2[i];
				flag = false;
				text = name + value;
				foreach (EquipmentNodeBase item in equipmentNodeCollection)
				{
					if (item != DownstreamNode)
					{
						if (item.FeedStreamName == text || item.Name == text)
						{
							flag = true;
							break;
						}
					}
				}
				if (!flag && !FlowsheetModel.ExternalNamesInUse.Contains(text))
				{
					break;
				}
			}
			return text;
		}

		public override EquipmentNodeEditBehaviour EditBehaviour()
		{
			return EquipmentNodeEditBehaviour.None;
		}

		public override bool IsReplaceableEndNode()
		{
			return false;
		}
	}
}
