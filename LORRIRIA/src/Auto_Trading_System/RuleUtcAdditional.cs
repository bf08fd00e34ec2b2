/*
 * Rule option enums for price units, position side, entry frequency, sizing units and signal
 * conflicts.
 */
namespace LORRIRIA.Auto_Trading_System {
	/// <summary>
	/// None and NotSet are separate members, with values 0 and 3.
	/// </summary>
	public enum EPriceUnit {
		None,

		Pips,

		Dollars,

		NotSet,
	}

	public enum PositionSide {
		Short,

		Long,

		Flat
	}

	public enum EntryFrequency {
		Multiple,

		One,

		AddToPosition
	}

	public enum AddToPositionSizeUnits {
		Lots,
	}

	public enum SignalConflict {
		Net,

		Reverse,

		Continue
	}

	public enum CustomDayBreakSizeUnits {
		Percent,

		Lots,
	}
}
