/*
 * Renko style choices: Fixed or ATR, with values 0 and 1.
 */
namespace LORRIRIA.Chart {
	public enum RenkoStyle {
		Fixed,
		ATR
	}
}
