/*
 * Holds per-key lists of component mass flows, with a lumped mode whose lists are sized to the
 * lumping component list. In lumped mode the constructor gives every flowsheet key a zero-filled
 * list of that length. When a fresh value is needed, GetNew prefers a copy of the default value,
 * then the lumped zero list, then an empty list.
 */
using System;
using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Downstream {
	/// <summary>
	/// A DoubleListDatum specialized for composition data.
	/// </summary>
	public class CompositionMassFlowListDatum : DoubleListDatum<CompositionMassFlow> {
		private readonly bool _isLumped;

		public override bool IsLumped {
			get { return _isLumped; }
		}

		public CompositionMassFlowListDatum(String id, string name, string description, DatumBehaviour behaviour,
			EquipmentNodeBase node, UnitSet units, bool userEditable, bool multiValue, bool isLumped,
			CompositionMassFlow defaultValue)
			: base(id, name, description, behaviour, node, units, userEditable, multiValue, defaultValue) {

			_isLumped = isLumped;
			if (_isLumped) {
				foreach (object k in FlowsheetModel.Keys) { SetKeyValue(k, GetLumpedNew()); }
			}
		}

		private static CompositionMassFlow GetLumpedNew() {
			CompositionMassFlow cf = new CompositionMassFlow();
			cf.Clear();
			// Each lumped component starts with a flow of zero.
			for (int i = 0; i < ComponentList.LumpingList.Components.Count; ++i) { cf.Add(0); }
			cf.TrimExcess();
			return cf;
		}

		protected override CompositionMassFlow GetNew() {
			if (null != DefaultValue) { return DefaultValue.CloneList() as CompositionMassFlow; }
			if (_isLumped) { return GetLumpedNew(); }
			return new CompositionMassFlow();
		}
	}
}
