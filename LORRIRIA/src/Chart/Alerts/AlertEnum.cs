/*
 * Alert callback signature and the alert lifecycle statuses.
 */
namespace LORRIRIA.Chart.Alerts {
	public delegate void AlertEventHandler(Alert alert);

	public enum AlertStatus {
		Initializing,
		Started,
		Stoped
	}
}
