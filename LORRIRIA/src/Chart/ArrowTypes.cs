/*
 * Arrow marker kinds: four directions plus buy, sell and hold.
 */
namespace LORRIRIA.Chart {
	public enum ArrowTypes {
		Up,
		Down,
		Left,
		Right,
		Buy,
		Sell,
		Hold
	}
}
