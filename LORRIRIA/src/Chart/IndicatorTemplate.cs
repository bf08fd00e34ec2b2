/*
 * Callback types for restoring chart settings and saved indicator lists, with a flag for restoring
 * volume.
 */
using System.Collections.Generic;

namespace LORRIRIA.Chart {
	public delegate void RestoreChartSettings(RestoreSettings settings);
	public delegate void RestoreAllIndicatorsCallback(List<IndicatorSaveItem> indicators, bool restoreVolume);
}
