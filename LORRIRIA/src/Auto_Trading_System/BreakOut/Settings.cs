/*
 * Enums for breakout trading progress, order sizing and stop placement.
 */
namespace LORRIRIA.Auto_Trading_System.BreakOut {
	internal enum DaybreakState {
		Initial,

		OrderPlaced,

		PositionAdded,
	}

	public enum OrderSizeType {
		LotSize,

		PercentOfAccount,
	}

	public enum StopType {
		Fixed,

		Dynamic,
	}
}
