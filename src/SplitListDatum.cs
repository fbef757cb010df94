/*
 * Holds per-key lists of component split values, with a lumped mode whose lists are sized to the
 * lumping component list. In lumped mode the constructor seeds every flowsheet key through GetNew.
 * GetNew prefers a copy of the default value, then a zero-filled lumped list, then an empty list.
 */
using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Downstream {
	/// <summary>
	/// A DoubleListDatum specialized for split data.
	/// </summary>
	public class SplitListDatum : DoubleListDatum<SplitCollection> {
		private readonly bool _isLumped;
		
		public override bool IsLumped {
			get { return _isLumped; }
		}

		public SplitListDatum(string id, string name, string description, DatumBehaviour behaviour,
			EquipmentNodeBase node, UnitSet units, bool userEditable, bool multiValue, bool isLumped, SplitCollection defaultValue)
			: base(id, name, description, behaviour, node, units, userEditable, multiValue, defaultValue) {

			_isLumped = isLumped;
			if (_isLumped) {
				// Lumped datums start every existing key with a new list, as GetNew creates it.
				foreach (object k in FlowsheetModel.Keys) { SetKeyValue(k, GetNew()); }
			}
		}

		private static SplitCollection GetLumpedNew() {
			SplitCollection sc = new SplitCollection();
			sc.Clear();
			// Each lumped component starts with a split of zero.
			for (int i = 0; i < ComponentList.LumpingList.Components.Count; ++i) { sc.Add(0); }
			sc.TrimExcess();
			return sc;
		}

		protected override SplitCollection GetNew() {
			if (null != DefaultValue) { return DefaultValue.CloneList() as SplitCollection; }
			if (_isLumped) { return GetLumpedNew(); }
			return new SplitCollection();
		}
	}
}
