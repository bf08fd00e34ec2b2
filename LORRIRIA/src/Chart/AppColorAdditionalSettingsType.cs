/*
 * Chart elements that take extra color settings, from labels to candlesticks and tools.
 */
namespace LORRIRIA.Chart {
	public enum AppColorAdditionalSettingsType {
		RulerBox,
		UpLabel,
		DownLabel,
		RightLabel,
		LeftLabel,
		BuyLabel,
		SellLabel,
		BearishCandelstick,
		BullishCandelstick,
		MagnetTool,
		BarsOverlay,
		TradableSmartFibs
	}
}
