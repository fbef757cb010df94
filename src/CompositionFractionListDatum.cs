using System;
using BelneLia.Common.Library;
using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Downstream {
	/// <summary>
	/// An ListDatum for handling DataModel-defined composition fraction values.  It's value
	/// type is a CompositionFraction, and it adds processing for units and composition.
	/// </summary>
	public class CompositionFractionListDatum : DoubleListDatum<CompositionFraction> {
        /// <summary>
        /// Creates and loads a datum from the specified model ID and data model object.
        /// </summary>
        /// <param name="dataModel">The datamodel that has the datum with the specified model ID.</param>
        /// <param name="modelId">The model ID of the datum to use to create this datum object.</param>
        /// <param name="behaviour">An indication of the datum's purpose in the flowsheet.</param>
        /// <param name="node">The node in the flowsheet that contains this datum.</param>
        /// <param name="userEditable">Whether or not this datum can be edited by the user.</param>
        /// <param name="multiValue">Whether or not this datum understands and accepts multi-values.</param>
		/// <param name="isLumped">Whether or not this datum is defined in lumped component mode</param>
        /// <param name="defaultValue">The value to use when a new value is required, but one was not provided
        /// by the user or a call to SetValue.</param>
        /// <returns>A new CompositionFractionListDatum object.</returns>
		public static CompositionFractionListDatum Create(DataModel dataModel, String modelId,
			DatumBehaviour behaviour, EquipmentNodeBase node, bool userEditable, bool multiValue, bool isLumped, CompositionFraction defaultValue) {
			// The datum type decides the units. None gives no units, UnitSet builds them from
			// Options, and any other type throws.
			if (null == dataModel) { throw new ArgumentNullException("dataModel"); }
			DataModelDatum modelDatum = dataModel.GetDatum(modelId);
			UnitSet units;
			switch (modelDatum.Type) {
				case DataModelDatumType.None:
					units = null;
					break;
				case DataModelDatumType.UnitSet:
					// Options without a comma name a single unit set by its id.
					if (modelDatum.Options.IndexOf(',') < 0) {
						units = BelneLia.Ethylene.Common.Units.GetUnitSetById(modelDatum.Options);
						break;
					}
					// Options with a comma read as "mode,firstId,secondId". Modes other than the
					// three listed leave units null, and fewer than three parts throws on
					// indexing.
					String[] parts = modelDatum.Options.Split(',');
					switch (parts[0]) {
						case "fromExistingProduct":
							units = UnitSet.FromExistingProduct(
								BelneLia.Ethylene.Common.Units.GetUnitSetById(parts[1]), BelneLia.Ethylene.Common.Units.GetUnitSetById(parts[2]));
							break;
						case "fromExistingInverse":
							units = UnitSet.FromExistingInverse(
								BelneLia.Ethylene.Common.Units.GetUnitSetById(parts[1]), BelneLia.Ethylene.Common.Units.GetUnitSetById(parts[2]));
							break;
						case "fromExistingInverseSquare":
							units = UnitSet.FromExistingInverseSquare(
								BelneLia.Ethylene.Common.Units.GetUnitSetById(parts[1]), BelneLia.Ethylene.Common.Units.GetUnitSetById(parts[2]));
							break;
						default:
							units = null;
							break;
					}
					break;
				default:
					throw new InvalidOperationException(Properties.Resources.IncompatibleDatumType);
			}
			return new CompositionFractionListDatum(modelDatum.Id, modelDatum.Prompt, modelDatum.Description, 
				behaviour, node, units, userEditable, multiValue, isLumped, defaultValue);
		}

		private readonly bool _isLumped;
		
		public override bool IsLumped {
			get { return _isLumped; }
		}

		public CompositionFractionListDatum(string id, string name, string description, DatumBehaviour behaviour,
			EquipmentNodeBase node, UnitSet units, bool userEditable, bool multiValue, bool isLumped, CompositionFraction defaultValue)
			: base(id, name, description, behaviour, node, units, userEditable, multiValue, defaultValue) {

			_isLumped = isLumped;
			if (_isLumped) {
				// Lumped datums start every existing key with a list sized to the lumping list.
				foreach (object k in FlowsheetModel.Keys) { SetKeyValue(k, GetLumpedNew()); }
			}
		}

		private static CompositionFraction GetLumpedNew() {
			CompositionFraction cf = new CompositionFraction();
			cf.Clear();
			// Lumped fractions start at 1 per component, where the mass-flow and split lists start
			// at 0.
			for (int i = 0; i < ComponentList.LumpingList.Components.Count; ++i) { cf.Add(1); }
			cf.TrimExcess();
			return cf;
		}

		protected override CompositionFraction GetNew() {
			// The default is cloned so that keys never share the same list; it also takes
			// precedence over the lumped sizing.
			if (null != DefaultValue) { return DefaultValue.CloneList() as CompositionFraction; }
			if (_isLumped) { return GetLumpedNew(); }
			return new CompositionFraction();
		}
	}
}
