/*
 * Kinds of lines tied to orders, stop loss and take profit values, and alerts.
 */
namespace LORRIRIA.Chart {
	public enum EHLineType {
		OpenOrder,
		PendingOrder,
		PredefinedStopLossValues,
		PredefinedTakeProfitValues,
		Alert,
		StealthOrder,
		MatrixStopLossValue,
		MatrixTakeProfitValue
	}
}
