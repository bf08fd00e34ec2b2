/*
 * Shared trading types: a result callback, enums for action, execution and calculation, and a
 * chart-bound alert data provider.
 */
using System;
using System.Collections.Generic;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Auto_Trading_System {
	/// <summary>
	/// Reports whether an alert's action ran; status is optional and defaults to null.
	/// </summary>
	public delegate void TradingActionCallback(AutoTradingAlert alert, bool isExecuted, string status = null);

	public enum ETradingAction {
		None,
		Buy,
		Sell,
		Close
	}

	public enum EExecutionType {
		Manual,
		Visual,
		Auto,
		Background
	}

	public enum CalculationMode {
		Candle,
		Rate
	}

	public interface IChartDataProvider: IAlertDataProvider {
		string Id { get; }
		event EventHandler SourceSelectionChanged;
		void OnIndicatorsUpdateCallback(AutoTradingAlert alert, List<IndicatorState> indicators);
	}
}
