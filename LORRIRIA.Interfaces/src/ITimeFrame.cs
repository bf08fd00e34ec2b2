/*
 * Time frame contract that pairs an integer interval with an EPeriodicity unit.
 */
namespace LORRIRIA.Interfaces {
	public interface ITimeFrame {
		int Interval { get; set; }
		EPeriodicity Periodicity { get; set; }
	}
}
