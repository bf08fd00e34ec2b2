/*
 * Reacts to shortcut actions, smart-fib order updates and economic-calendar data for this chart
 * control. Key presses are passed with their modifiers and this chart to the global shortcut
 * manager. ShortCutManagerOnOnAction handles only actions whose invoker is this chart and moves
 * them to the UI thread. DoAction then maps each UserActions value to one of three things: a new
 * line study, a guarded command, or a flipped boolean property. AddEconomicEventOnChart turns
 * calendar events into marker arguments and hands them to StockChartX, requeuing itself on the
 * dispatcher when it is called off the UI thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml.Serialization;

using Microsoft.Win32;

using LORRIRIA.Auto_Trading_System;
using LORRIRIA.Broker;
using LORRIRIA.Chart.UndoRedo;
using LORRIRIA.DataManager;
using LORRIRIA.Interfaces;
using LORRIRIA.Interfaces.EconomicCalendar;
using LORRIRIA.PernissionManager;
using LORRIRIA.UserServer;

using NLog;
using NLog.Common;

using EventArgs = System.EventArgs;
using Point = System.Windows.Point;

namespace LORRIRIA.Chart
{
	public partial class ucChart
	{
		private void SmartFibsTradingManagerOnOrdersUpdatedForFib(object sender, EventArgs<string> eventArgs)
		{
			// Only an AutoABCDUpTool whose AlertID equals the event's string is updated.
			// FirstOrDefault takes the first match, so if two such tools share an ID only the
			// earlier one in the collection gets the new lines.
			var item = StockChartX.LineStudiesCollection.FirstOrDefault(p => p.AlertID.Equals(eventArgs.Value) && p is ModulusFE.LineStudies.AutoABCDUpTool);
			if (item == null)
			{
				return;
			}
			// The same string is the lookup key into SmartFibsTradingManager. The returned rate
			// lines replace the tool's market-order lines, and the forced refresh makes them
			// visible at once.
			var fiboRates = _core.SmartFibsTradingManager.GetFiboRatesLines(eventArgs.Value);
			((ModulusFE.LineStudies.AutoABCDUpTool)item).SetMarketOrdersLines(fiboRates);
			RefreshChartForce();
		}

		/// <summary>
		/// Any change to calendar orders only triggers ShowEventMarkersValidate; the event
		/// arguments are not read.
		/// </summary>
		private void EconomicCalendarManagerOnActiveOrdersUpdated(object sender, System.EventArgs eventArgs)
		{
			ShowEventMarkersValidate();
		}

		/// <summary>
		/// The two enums are compared by their integer values, so the check relies on both using
		/// the same numbering. For example, an event casting to 1 against a filter casting to 2
		/// gives 1 &gt;= 2, which is false, and the event is skipped; equal values pass.
		/// </summary>
		private bool AllowedByVolatility(ECEconomicEventVolatility volatility, ECEventVolatilityFilter volatilityFiter)
		{
			return ((int)volatility >= (int)volatilityFiter);
		}

		private void AddEconomicEventOnChart()
		{
			// Readiness is read and stored before the thread check, so a requeued call reads it
			// again when it runs on the UI thread. If the calendar is not ready, nothing is drawn
			// and the field is left false.
			_isEconomicalCalendarLoaded = _core.EconomicCalendarManager.IsCalendarReady;
			if (!_isEconomicalCalendarLoaded)
			{
				return;
			}

			// StockChartX and the chart panel are touched only on the dispatcher thread; any other
			// caller falls to the BeginInvoke branch below, which reruns the whole method there.
			if (Dispatcher.CheckAccess())
			{
				var ecEvents = _core.EconomicCalendarManager.GetEvents(Symbol).ToList();
				var dict = new Dictionary<long, List<ModulusFE.LineStudies.EconomicalEventMarkerArgs>>();
				// Upcoming and historical markers end up in this single list, which is passed to
				// StockChartX in one call.
				var listAllEvents = new List<ModulusFE.LineStudies.EconomicalEventMarkerArgs>();
				// Sorting by Time descending puts the latest events first in the list.
				foreach (var ev in ecEvents.OrderByDescending(a => a.Time))
				{
					// Only future events are kept here: anything at or before the current UTC time
					// is skipped, as is anything below the volatility filter.
					if (ev.TimeUTC <= DateTime.UtcNow || !AllowedByVolatility(ev.Volatility, EventVolatilityFilter))
					{
						continue;
					}
					var key = ev.TimeUTC.ToBinary();
					if (!dict.ContainsKey(key))
					{
						dict.Add(key, new List<ModulusFE.LineStudies.EconomicalEventMarkerArgs>());
					}
					// IsTradeConfigured asks the calendar manager whether an order already exists
					// for this symbol and the event's unique ID. IsTradingModularized is true when
					// either of the two power-fundy permissions is granted.
					var emArg = new ModulusFE.LineStudies.EconomicalEventMarkerArgs
					{
						Id = ev.EventID,
						IdUnique = ev.EventIDUnique,
						Name = ev.Name,
						Time = ev.Time,
						UtcTime = ev.TimeUTC,
						Description = ev.Description,
						Link = ev.Link,
						LinkDescription = ev.LinkDescription,
						Country = new ModulusFE.LineStudies.ECCountry
						{
							ShortName = ev.Country.ShortName,
							FullName = ev.Country.FullName,
							Currency = ev.Country.Currency
						},
						Category = ev.Category,
						Volatility = ev.Volatility,
						Actual = ev.Actual,
						Previous = ev.Previous,
						Consensus = ev.Consensus,
						Revision = ev.Revision,
						ConsensusDisplay = ev.ConsensusDisplay,
						PreviousDisplay = ev.PreviousDisplay,
						ActualDisplay = ev.ActualDisplay,
						RevisionDisplay = ev.RevisionDisplay,
						IsTradeConfigured = _core.EconomicCalendarManager.IsOrderForEventExisting(Symbol, ev.EventIDUnique),
						IsTradingModularized = (Core.GlobalCore.PermissionManager[PermissionType.PowerFundyTrading] || Core.GlobalCore.PermissionManager[PermissionType.PowerFundyTradingEmp])
					};
					// Called only after Country has been built, so the Currency it works from is
					// already set.
					emArg.Country.SetFlagByCurrency();
					listAllEvents.Add(emArg);
				}

				// Historical markers are added only when ShowHistoricalEventMarkers is on. Unlike
				// upcoming events, they are filtered by volatility alone and not by time.
				if (ShowHistoricalEventMarkers)
				{
					var histEventsAll = _core.EconomicCalendarManager.GetHistoricalEvents(Symbol).ToList();
					var histDict = new Dictionary<long, List<ModulusFE.LineStudies.EconomicalEventMarkerArgs>>();
					foreach (var ev in histEventsAll.OrderByDescending(a => a.Time))
					{
						if (!AllowedByVolatility(ev.Volatility, EventVolatilityFilter))
						{
							continue;
						}
						var key = ev.TimeUTC.ToBinary();
						if (!histDict.ContainsKey(key))
						{
							histDict.Add(key, new List<ModulusFE.LineStudies.EconomicalEventMarkerArgs>());
						}
						// Same mapping as above, except that IsTradeConfigured is fixed to true
						// instead of asking the calendar manager about an existing order.
						var emArg = new ModulusFE.LineStudies.EconomicalEventMarkerArgs
						{
							Id = ev.EventID,
							IdUnique = ev.EventIDUnique,
							Name = ev.Name,
							Time = ev.Time,
							UtcTime = ev.TimeUTC,
							Description = ev.Description,
							Link = ev.Link,
							LinkDescription = ev.LinkDescription,
							Country = new ModulusFE.LineStudies.ECCountry
							{
								ShortName = ev.Country.ShortName,
								FullName = ev.Country.FullName,
								Currency = ev.Country.Currency
							},
							Category = ev.Category,
							Volatility = ev.Volatility,
							Actual = ev.Actual,
							Previous = ev.Previous,
							Consensus = ev.Consensus,
							Revision = ev.Revision,
							ConsensusDisplay = ev.ConsensusDisplay,
							PreviousDisplay = ev.PreviousDisplay,
							ActualDisplay = ev.ActualDisplay,
							RevisionDisplay = ev.RevisionDisplay,
							IsTradeConfigured = true,
							IsTradingModularized = (Core.GlobalCore.PermissionManager[PermissionType.PowerFundyTrading] || Core.GlobalCore.PermissionManager[PermissionType.PowerFundyTradingEmp])
						};
						emArg.Country.SetFlagByCurrency();
						listAllEvents.Add(emArg);
					}
				}

				// Without a chart panel the method returns after building the list, so no markers
				// are added and no refresh happens.
				if (_chartPanel == null)
				{
					return;
				}
				var chartPanelId = _chartPanel.Index;
				// The callback runs when a marker is activated. It creates an order for the event
				// if none exists for this symbol, and otherwise opens the existing one for
				// editing. The key prefix and panel index are passed along with the markers.
				StockChartX.AddEconomicalEvents(listAllEvents, (sender, args) =>
				{
					if (!_core.EconomicCalendarManager.IsOrderForEventExisting(Symbol, args.Data))
					{
						_core.EconomicCalendarManager.SetOrderForEvent(Symbol, args.Data);
					}
					else
					{
						_core.EconomicCalendarManager.EditOrderForEvent(Symbol, args.Data);
					}
				}, EconomicMarkerKeyPrefix, chartPanelId);
				RefreshChartForce();
			}
			else
			{
				Dispatcher.BeginInvoke(new Action(AddEconomicEventOnChart));
			}
		}

		/// <summary>
		/// Every chart receives the global manager's actions, so comparing by reference drops those
		/// raised for another chart instance.
		/// </summary>
		private void ShortCutManagerOnOnAction(object sender, UserActionArgs args)
		{
			if (!ReferenceEquals(this, args.Invoker))
			{
				return;
			}

			// The action may arrive on a non-UI thread. In that case it is queued with
			// BeginInvoke, which runs it later without blocking the caller.
			if (Dispatcher.CheckAccess())
			{
				DoAction(args.UserActions);
			}
			else
			{
				Dispatcher.BeginInvoke(new Action(() => DoAction(args.UserActions)));
			}
		}

		/// <summary>
		/// Each case does one of three things: it adds a line study of the given type, runs a
		/// command only when CanExecute allows (otherwise the press does nothing), or flips a
		/// boolean property. Values with no case are ignored.
		/// </summary>
		private void DoAction(UserActions action)
		{
			switch (action)
			{
				case UserActions.FiboRetracement:
					AddLineStudyOnChart(ModulusFE.LineStudies.LineStudy.StudyTypeEnum.FiboRetracementTool);
					break;

				case UserActions.TrendLine:
					AddLineStudyOnChart(ModulusFE.LineStudies.LineStudy.StudyTypeEnum.TrendLineTool);
					break;

				case UserActions.FiboTimezone:
					AddLineStudyOnChart(ModulusFE.LineStudies.LineStudy.StudyTypeEnum.FiboTimeZone);
					break;

				case UserActions.Image:
					AddLineStudyOnChart(ModulusFE.LineStudies.LineStudy.StudyTypeEnum.Picture);
					break;

				// Image from clipboard goes through a command rather than AddLineStudyOnChart,
				// unlike Image above.
				case UserActions.AddImageFromClipboard:
					if (AddImageCommand.CanExecute(this))
					{
						AddImageCommand.Execute(this);
					}
					break;

				case UserActions.AddGannFan:
					AddLineStudyOnChart(ModulusFE.LineStudies.LineStudy.StudyTypeEnum.GannFan);
					break;

				case UserActions.AddGannBox:
					AddLineStudyOnChart(ModulusFE.LineStudies.LineStudy.StudyTypeEnum.GannBox);
					break;

				case UserActions.AddImpulseTool:
					AddLineStudyOnChart(ModulusFE.LineStudies.LineStudy.StudyTypeEnum.ImpulseTool);
					break;

				case UserActions.ElliotWave:
					AddLineStudyOnChart(ModulusFE.LineStudies.LineStudy.StudyTypeEnum.ElliottWaveTool);
					break;

				case UserActions.AddReverseElliottWaveTool:
					AddLineStudyOnChart(ModulusFE.LineStudies.LineStudy.StudyTypeEnum.ReverseElliottWaveTool);
					break;
				//history event
				case UserActions.DrawHistoryPatternTool:
					AddLineStudyOnChart(ModulusFE.LineStudies.LineStudy.StudyTypeEnum.HistoricalEventsTool);
					break;

				//Arrows
				case UserActions.ArrowUp:
					if (AddArrowUpCommand.CanExecute(this))
					{
						AddArrowUpCommand.Execute(this);
					}
					break;

				case UserActions.ArrowDown:
					if (AddArrowDnCommand.CanExecute(this))
					{
						AddArrowDnCommand.Execute(this);
					}
					break;

				case UserActions.ArrowLeft:
					if (AddArrowLfCommand.CanExecute(this))
					{
						AddArrowLfCommand.Execute(this);
					}
					break;

				case UserActions.ArrowRight:
					if (AddArrowRgCommand.CanExecute(this))
					{
						AddArrowRgCommand.Execute(this);
					}
					break;

				case UserActions.ArrowBuy:
					if (AddArrowBuyCommand.CanExecute(this))
					{
						AddArrowBuyCommand.Execute(this);
					}
					break;

				case UserActions.ArrowSell:
					if (AddArrowSellCommand.CanExecute(this))
					{
						AddArrowSellCommand.Execute(this);
					}
					break;

				// The alert shortcuts add HorizontalLine and VerticalLine studies, which are
				// distinct study types from the HLine and VLine cases below.
				case UserActions.AddPriceAlert:
					AddLineStudyOnChart(ModulusFE.LineStudies.LineStudy.StudyTypeEnum.HorizontalLine);
					break;

				case UserActions.AddTimeAlert:
					AddLineStudyOnChart(ModulusFE.LineStudies.LineStudy.StudyTypeEnum.VerticalLine);
					break;

				case UserActions.HLine:
					AddLineStudyOnChart(ModulusFE.LineStudies.LineStudy.StudyTypeEnum.HLine);
					break;

				case UserActions.VLine:
					AddLineStudyOnChart(ModulusFE.LineStudies.LineStudy.StudyTypeEnum.VLine);
					break;

				case UserActions.AddHalfLine:
					AddLineStudyOnChart(ModulusFE.LineStudies.LineStudy.StudyTypeEnum.HalfHLine);
					break;

				case UserActions.AndrewsPitchfork:
					AddLineStudyOnChart(ModulusFE.LineStudies.LineStudy.StudyTypeEnum.AndrewsPitchfork);
					break;

				// AddIndianFan adds the TironeLevels study type.
				case UserActions.AddIndianFan:
					AddLineStudyOnChart(ModulusFE.LineStudies.LineStudy.StudyTypeEnum.TironeLevels);
					break;

				case UserActions.FiboArc:
					AddLineStudyOnChart(ModulusFE.LineStudies.LineStudy.StudyTypeEnum.FibonacciArcTool);
					break;

				case UserActions.AddArrowLine:
					AddLineStudyOnChart(ModulusFE.LineStudies.LineStudy.StudyTypeEnum.ArrowLineTool);
					break;

				case UserActions.AddStarLine:
					AddLineStudyOnChart(ModulusFE.LineStudies.LineStudy.StudyTypeEnum.StarLineTool);
					break;

				case UserActions.AddExtendedLine:
					AddLineStudyOnChart(ModulusFE.LineStudies.LineStudy.StudyTypeEnum.ExtendedLineTool);
					break;

				case UserActions.AddRayLine:
					AddLineStudyOnChart(ModulusFE.LineStudies.LineStudy.StudyTypeEnum.RayLineTool);
					break;

				case UserActions.AddArrowHead:
					AddLineStudyOnChart(ModulusFE.LineStudies.LineStudy.StudyTypeEnum.ArrowHeadTool);
					break;

				// FiboChannel uses the two-point channel study type.
				case UserActions.FiboChannel:
					AddLineStudyOnChart(ModulusFE.LineStudies.LineStudy.StudyTypeEnum.FiboChannelTool2Points);
					break;

				case UserActions.AddChannelTool:
					AddLineStudyOnChart(ModulusFE.LineStudies.LineStudy.StudyTypeEnum.ChannelToolWithinRetracement);
					break;

				case UserActions.AddGannGrid:
					AddLineStudyOnChart(ModulusFE.LineStudies.LineStudy.StudyTypeEnum.GannGrid);
					break;

				case UserActions.AddPowerfundyFan:
					AddLineStudyOnChart(ModulusFE.LineStudies.LineStudy.StudyTypeEnum.PowerfundyFanTool);
					break;

				//SR
				//real time 
				case UserActions.SmartSupport:
					// Each press flips the flag, so pressing the same shortcut twice restores the
					// previous state. The same holds for every toggle case that follows.
					IsAutoSupportLine = !IsAutoSupportLine;
					break;

				case UserActions.SmartResistance:
					IsAutoResistanceLine = !IsAutoResistanceLine;
					break;

				case UserActions.SmartPivot:
					IsAutoPivotLine = !IsAutoPivotLine;
					break;

				//on timeframe
				case UserActions.DailyEncaps:
					IsDailyEnabled = !IsDailyEnabled;
					break;

				case UserActions.WeeklyEncaps:
					IsWeeklyEnabled = !IsWeeklyEnabled;
					break;

				//overlay bars 
				case UserActions.CandleOverlay:
					if (OverlayBarsCommand.CanExecute(this))
					{
						OverlayBarsCommand.Execute(this);
					}
					break;

				case UserActions.BearishEngulfing:
					IsBearishEngulfing = !IsBearishEngulfing;
					break;

				case UserActions.BullishEngulfing:
					IsBullishEngulfing = !IsBullishEngulfing;
					break;

				case UserActions.BearishShootingStar:
					IsBearishShootingStar = !IsBearishShootingStar;
					break;

				case UserActions.BullishShootingStar:
					IsBullishShootingStar = !IsBullishShootingStar;
					break;

				// The pattern shortcuts map onto direction-specific properties: for example
				// TweezerTops sets the bearish flag and TweezerBottoms the bullish one.
				case UserActions.TweezerTops:
					IsBearishTweezerTops = !IsBearishTweezerTops;
					break;

				case UserActions.TweezerBottoms:
					IsBullishTweezerBottoms = !IsBullishTweezerBottoms;
					break;

				case UserActions.EveningStars:
					IsBearishEveningStars = !IsBearishEveningStars;
					break;

				case UserActions.MorningStars:
					IsBullishMorningStars = !IsBullishMorningStars;
					break;

				case UserActions.PiercingLine:
					IsBullishPiercingLine = !IsBullishPiercingLine;
					break;

				case UserActions.DarkCloudCover:
					IsBearishDarkCloudCover = !IsBearishDarkCloudCover;
					break;

				// Flips a single property that covers all candlestick patterns; the individual
				// pattern flags are not touched here.
				case UserActions.SelectAllCandlesticks:
					IsAllcandlestickSelected = !IsAllcandlestickSelected;
					break;

				//chart tools
				case UserActions.CrossHair:
					IsCrosshairActive = !IsCrosshairActive;
					break;

				case UserActions.MagnetTool:
					MagnetTool = !MagnetTool;
					break;

				// Ruler flips IsInfoBoxActive, not a separate ruler property.
				case UserActions.Ruler:
					IsInfoBoxActive = !IsInfoBoxActive;
					break;

				//Remove all Drawings
				case UserActions.RemoveAllDrawings:
					if (RemoveAllDrawingsCommand.CanExecute(this))
					{
						RemoveAllDrawingsCommand.Execute(this);
					}
					break;

				//Undo Redo
				case UserActions.Undo:
					// The CanUndo and CanRedo checks make the shortcut a no-op when there is
					// nothing to undo or redo.
					if (_undoRedoManager.CanUndo())
					{
						_undoRedoManager.Undo();
					}
					break;

				case UserActions.Redo:
					if (_undoRedoManager.CanRedo())
					{
						_undoRedoManager.Redo();
					}
					break;

				//Chart Properties
				case UserActions.IndicatorWindow:
					// Passes null to ShowIndicatorsPropertyWindow rather than a specific
					// indicator.
					ShowIndicatorsPropertyWindow(null);
					break;

				case UserActions.ATSWindow:
					ATSDeployWindow();
					break;

				//Alarm
				case UserActions.ChartAlertWindow:
					if (AlarmCommand.CanExecute(this))
					{
						AlarmCommand.Execute(this);
					}
					break;

				//Chart Settings
				case UserActions.ChartSettings:
					if (ChartSettingsCommand.CanExecute(this))
					{
						ChartSettingsCommand.Execute(this);
					}
					break;

				case UserActions.ChartMenu:
					// ChartMenu runs a command held by CommandsVM instead of one on this control.
					if (CommandsVM.ShowCommandsCommand.CanExecute(this))
					{
						CommandsVM.ShowCommandsCommand.Execute(this);
					}
					break;

				case UserActions.ObjectProperties:
					if (ShowPropertiesCommand.CanExecute(this))
					{
						ShowPropertiesCommand.Execute(this);
					}
					break;

				//Refreshing
				case UserActions.RefreshChart:
					if (RefreshChartCommand.CanExecute(this))
					{
						RefreshChartCommand.Execute(this);
					}
					break;

				//Drawings
				case UserActions.CopyObject:
					// Copy and paste call their handlers directly, with no CanExecute check.
					CopyObject_Executed();
					break;

				case UserActions.PastObject:
					PastObject_Executed();
					break;

				//Zooms & Scrolling
				case UserActions.ZoomIn:
					if (ZoomInCommand.CanExecute(this))
					{
						ZoomInCommand.Execute(this);
					}
					break;

				case UserActions.ZoomOut:
					if (ZoomOutCommand.CanExecute(this))
					{
						ZoomOutCommand.Execute(this);
					}
					break;

				case UserActions.RefreshZoom:
					if (ResetZoomCommand.CanExecute(this))
					{
						ResetZoomCommand.Execute(this);
					}
					break;

				case UserActions.AutoScale:
					if (ResetScaleCommand.CanExecute(this))
					{
						ResetScaleCommand.Execute(this);
					}
					break;

				case UserActions.UserZoom:
					if (ZoomUserAreaCommand.CanExecute(this))
					{
						ZoomUserAreaCommand.Execute(this);
					}
					break;

				case UserActions.ResetCursor:
					if (ResetCursorCommand.CanExecute(this))
					{
						ResetCursorCommand.Execute(this);
					}
					break;

				//Print and saving
				case UserActions.PrintChart:
					if (PrintCommand.CanExecute(this))
					{
						PrintCommand.Execute(this);
					}
					break;

				// ExportToExcel runs the CSV export command.
				case UserActions.ExportToExcel:
					if (ExportToCSVCommand.CanExecute(this))
					{
						ExportToCSVCommand.Execute(this);
					}
					break;

				case UserActions.SaveChart:
					if (SaveChartCommand.CanExecute(this))
					{
						SaveChartCommand.Execute(this);
					}
					break;

				case UserActions.SaveChartToCloud:
					if (SaveChartToCloudCommand.CanExecute(this))
					{
						SaveChartToCloudCommand.Execute(this);
					}
					break;

				case UserActions.SaveChartTemplate:
					if (SaveTemplateCommand.CanExecute(this))
					{
						SaveTemplateCommand.Execute(this);
					}
					break;

				case UserActions.SaveChartTemplateToCloud:
					if (SaveCloudTemplateCommand.CanExecute(this))
					{
						SaveCloudTemplateCommand.Execute(this);
					}
					break;

				case UserActions.OpenChartTemplate:
					if (LoadTemplateCommand.CanExecute(this))
					{
						LoadTemplateCommand.Execute(this);
					}
					break;

				case UserActions.OpenChartTemplateFromCloud:
					if (LoadCloudTemplateCommand.CanExecute(this))
					{
						LoadCloudTemplateCommand.Execute(this);
					}
					break;
				// Opens the context menu directly, with no command guard.
				case UserActions.ContextMenu:
					ShowContextMenu();
					break;

				// Drawing, pattern and smart-tool shortcuts run the toolbar's commands; Delete runs the
				// Delete-key command, which removes the selection.
				case UserActions.Circle:
					if (AddCircleCommand.CanExecute(this))
					{
						AddCircleCommand.Execute(this);
					}
					break;
				case UserActions.Rectangle:
					if (AddRectangleCommand.CanExecute(this))
					{
						AddRectangleCommand.Execute(this);
					}
					break;
				case UserActions.ParallelLine:
					if (AddParallelLineCommand.CanExecute(this))
					{
						AddParallelLineCommand.Execute(this);
					}
					break;
				case UserActions.FreeHandDraw:
					if (AddFreeHandDrawCommand.CanExecute(this))
					{
						AddFreeHandDrawCommand.Execute(this);
					}
					break;
				case UserActions.TrendAngle:
					if (AddTrendAngleCommand.CanExecute(this))
					{
						AddTrendAngleCommand.Execute(this);
					}
					break;
				case UserActions.Text:
					if (DrawTextCommand.CanExecute(this))
					{
						DrawTextCommand.Execute(this);
					}
					break;
				case UserActions.ABCDTool:
					if (AddAbcdToolCommand.CanExecute(this))
					{
						AddAbcdToolCommand.Execute(this);
					}
					break;
				case UserActions.KingsKrown:
					if (AddKingsCrownCommand.CanExecute(this))
					{
						AddKingsCrownCommand.Execute(this);
					}
					break;
				case UserActions.HeadAndShoulders:
					if (AddHeadAndShoulderCommand.CanExecute(this))
					{
						AddHeadAndShoulderCommand.Execute(this);
					}
					break;
				case UserActions.XABCD:
					if (AddXabcdCommand.CanExecute(this))
					{
						AddXabcdCommand.Execute(this);
					}
					break;
				case UserActions.TrianglePattern:
					if (AddTrianglePatternCommand.CanExecute(this))
					{
						AddTrianglePatternCommand.Execute(this);
					}
					break;
				// ABCDLabel runs AddAabcdeToolsCommand, which is separate from ABCDTool's
				// AddAbcdToolCommand above.
				case UserActions.ABCDLabel:
					if (AddAabcdeToolsCommand.CanExecute(this))
					{
						AddAabcdeToolsCommand.Execute(this);
					}
					break;
				case UserActions.Label12345:
					if (Add12345ToolsCommand.CanExecute(this))
					{
						Add12345ToolsCommand.Execute(this);
					}
					break;
				case UserActions.LORRIRIAFiboRetracement:
					if (AddLORRIRIAFiboRetracementCommand.CanExecute(this))
					{
						AddLORRIRIAFiboRetracementCommand.Execute(this);
					}
					break;
				case UserActions.FiboFan:
					if (AddFiboFanCommand.CanExecute(this))
					{
						AddFiboFanCommand.Execute(this);
					}
					break;
				case UserActions.FiboExpansion:
					if (AddFiboExpansionCommand.CanExecute(this))
					{
						AddFiboExpansionCommand.Execute(this);
					}
					break;
				// SmartFibo and SmartTrend run the up-variant commands of their auto tools.
				case UserActions.SmartFibo:
					if (UpAutoAbcdToolCommand.CanExecute(this))
					{
						UpAutoAbcdToolCommand.Execute(this);
					}
					break;
				case UserActions.SmartTrend:
					if (AutoTrendlineUpToolCommand.CanExecute(this))
					{
						AutoTrendlineUpToolCommand.Execute(this);
					}
					break;
				case UserActions.Delete:
					if (DeleteKeyCommand.CanExecute(this))
					{
						DeleteKeyCommand.Execute(this);
					}
					break;
			}
		}

		private void UcChart_OnKeyDown(object sender, KeyEventArgs e)
		{
			// Keys are not treated as shortcuts while the user is drawing, outside the regular
			// workspace, or when a TextBox raised the event. This keeps typing in text fields from
			// firing chart actions.
			if (_isUserDraw || !IsRegularWsp || e.OriginalSource is TextBox)
			{
				return;
			}
			// WPF reports Key.System when Alt is held and puts the real key in SystemKey, so
			// SystemKey is forwarded in that case. This lets Alt combinations match their
			// shortcuts.
			if (e.Key != Key.System)
				Core.GlobalCore.ShortCutManager.DoAction(Keyboard.Modifiers, e.Key, this);
			else
				Core.GlobalCore.ShortCutManager.DoAction(Keyboard.Modifiers, e.SystemKey, this);
		}
	}
}
