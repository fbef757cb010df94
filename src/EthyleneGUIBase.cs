/*
 * Flag enums for datum behaviour, state and change events, and the handler delegates that carry
 * them.
 */
using System;


namespace BelneLia.Ethylene.Downstream
{
	[Flags]
		public enum DatumBehaviour
	{Unknown = 0,
		/// <summary>
		/// The input behaviours nest. Configurable contains DesignTime's bit, and CalculatedInput
		/// and Schedulable contain Configurable's bits. Output contains Intermediate's bit. So a
		/// test for the DesignTime bit also matches the other three input kinds.
		/// </summary>
		DesignTime = 1 << 0,
		Configurable = 1 << 0 | 1 << 1,
		CalculatedInput = 1 << 0 | 1 << 1 | 1 << 2,
		Schedulable = 1 << 0 | 1 << 1 | 1 << 3,
		Intermediate = 1 << 4,
		Output = 1 << 5 | 1 << 4,
		BehaviourMask = 0xFF
	}
	[Flags]
		public enum DatumState {Ok = 0, Default = 1 << 0, Low = 1 << 1, High = 1 <<2, LimitMask = 1<<1 | 1<<2 | 1<<3, Warning = 1<<4, Error = 1<<5, SeverityMask = 1<<4 | 1<<5, Unknown = 1 << 6, ErrorKeyNotPresent = 1 << 7}

	[Flags]
		public enum DatumEventType {None = 0, ValueChanged = 1 << 0, KeyAdded = 1 << 1, KeyRemoved = 1 << 2, BeginUpdate = 1 << 3, Other = 1 << 4, EndUpdate = 1 << 5}

	public delegate void DatumChangedHandler (Datum datum, DatumChangedEventArgs e);

	public delegate object GetDatumValue (Datum datum, object key, object value, bool createNew);

}
