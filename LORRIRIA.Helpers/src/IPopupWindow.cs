/*
 * Contract for a popup window: whether it is shown, and the PopupManager that owns it.
 */
namespace LORRIRIA {
	public interface IPopupWindow {
		bool IsShown { get; set; }
		PopupManager Manager { get; set; }
	}
}
