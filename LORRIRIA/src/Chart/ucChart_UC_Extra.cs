/*
 * Exposes chart toggles as bindable boolean properties: weekly and daily encapsulation, smart
 * support, resistance and pivot lines, and the candlestick pattern flags. Each setter follows the
 * same sequence. It returns early when its backing object is missing or the value is unchanged,
 * applies the change, records an undo entry through TrackBoolableProperties unless _fromUndoRedo
 * is set, raises PropertyChanged, and reports analytics only when enabling after _settingsApplied.
 * Smart lines are kept in the chart's line study collection, not in a field. AddAutoLine builds
 * one from the template style through ApplySettingsToAutoLine, and RemoveAutoLine deletes every
 * line of a type. The pattern setters use _skipCheckAll while they clear the all-patterns toggle.
 */
using System;
using System.Linq;
using LORRIRIA.Classes;
using LORRIRIA.Classes.AppColors;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using ModulusFE.Indicators;
using ModulusFE.LineStudies;
using ModulusFE.Utilities;
using LORRIRIA.Chart.UndoRedo;
using LORRIRIA.Indicators;

namespace LORRIRIA.Chart
{
    public partial class ucChart
    {
        /// <summary>
        /// Returns false when no encapsulation exists, and the setter ignores the value in that
        /// case. Setting the current value does nothing, and no undo entry or change notification
        /// is raised.
        /// </summary>
        public bool IsWeeklyEnabled
        {
            get { return _weeklyEncapsulation != null && _weeklyEncapsulation.IsEnable; }
            set
            {
                if (_weeklyEncapsulation == null)
                    return;

                if (Equals(value, _weeklyEncapsulation.IsEnable))
                    return;

                // Changes that come from undo or redo are not tracked, so replaying history does
                // not create new entries.
                if (!_fromUndoRedo)
                    TrackBoolableProperties("IsWeeklyEnabled", value);

                // Here the undo entry is recorded before the encapsulation changes. The line study
                // and candlestick setters below apply the change first and record it afterwards.
                _weeklyEncapsulation.IsEnable = value;
                OnPropertyChanged("IsWeeklyEnabled");

                // Feature usage is reported only when enabling after settings are applied, so
                // loading saved settings is not counted.
                if (value && _settingsApplied)
                    AnalyticHelper.TrackFeature(EFeatureGroup.Charting, "WeeklyEncapsulation");
            }
        }

        /// <summary>
        /// Works like IsWeeklyEnabled for the daily encapsulation. It reads false with no
        /// encapsulation, ignores sets then, skips unchanged values and does not track changes made
        /// during undo or redo.
        /// </summary>
        public bool IsDailyEnabled
        {
            get 
            {                
                return _dailyEncapsulation != null && _dailyEncapsulation.IsEnable;
            }
            set
            {
                if (_dailyEncapsulation == null)
                    return;

                if (Equals(value, _dailyEncapsulation.IsEnable))
                    return;

                if (!_fromUndoRedo)
                    TrackBoolableProperties("IsDailyEnabled", value);

                // The PropertyChanged notification is raised only after the encapsulation holds
                // the new value, so bindings that reread the getter see the update.
                _dailyEncapsulation.IsEnable = value;
                OnPropertyChanged("IsDailyEnabled");

                // Only turning the option on is reported, and only after settings are applied.
                // Turning it off is never reported.
                if (value && _settingsApplied)
                    AnalyticHelper.TrackFeature(EFeatureGroup.Charting, "DailyEncapsulation");
            }
        }

        /// <summary>
        /// Counts as on only when bars exist and at least one line of this type is present, so an
        /// empty chart always reads false.
        /// </summary>
        public bool IsAutoSupportLine
        {
            get
            {
                // The state is read from the chart each time and is not stored, so it follows
                // whatever lines of this type are actually on the chart, however they got there.
                return StockChartX.RecordCount > 0 && StockChartX.GetLineStudyCountByType(LineStudy.StudyTypeEnum.AutoSupportLine) > 0;
            }
            set
            {
                // Unlike the encapsulation setters, this one raises the change notification even
                // when nothing changed, so bound toggle buttons resync with the real chart state.
                if (IsAutoSupportLine != value)
                {
                    // Setting true adds one new line of this type. Setting false removes every
                    // line of this type, not just the one this setter added.
                    if (value)
                    {
                        AddAutoLine(LineStudy.StudyTypeEnum.AutoSupportLine);
                    }
                    else
                    {
                        RemoveAutoLine(LineStudy.StudyTypeEnum.AutoSupportLine);
                    }
                    // The undo entry is recorded only inside the changed branch, so the
                    // unconditional notification below never creates history.
                    if (!_fromUndoRedo)
                        TrackBoolableProperties("IsAutoSupportLine", value);
                }

                OnPropertyChanged("IsAutoSupportLine");
            }
        }

        /// <summary>
        /// Same behaviour as IsAutoSupportLine, applied to AutoResistanceLine studies.
        /// </summary>
        public bool IsAutoResistanceLine
        {
            get
            {
                return StockChartX.RecordCount > 0 && StockChartX.GetLineStudyCountByType(LineStudy.StudyTypeEnum.AutoResistanceLine) > 0;
            }
            set
            {
                if (IsAutoResistanceLine != value)
                {
                    if (value)
                    {
                        AddAutoLine(LineStudy.StudyTypeEnum.AutoResistanceLine);
                    }
                    else
                    {
                        RemoveAutoLine(LineStudy.StudyTypeEnum.AutoResistanceLine);
                    }
                    if (!_fromUndoRedo)
                        TrackBoolableProperties("IsAutoResistanceLine", value);
                }

                OnPropertyChanged("IsAutoResistanceLine");
            }
        }

        /// <summary>
        /// Same behaviour as IsAutoSupportLine, applied to AutoPivotLine studies.
        /// </summary>
        public bool IsAutoPivotLine
        {
            get
            {
                return StockChartX.RecordCount > 0 && StockChartX.GetLineStudyCountByType(LineStudy.StudyTypeEnum.AutoPivotLine) > 0;
            }
            set
            {
                if (IsAutoPivotLine != value)
                {
                    if (value)
                    {
                        AddAutoLine(LineStudy.StudyTypeEnum.AutoPivotLine);
                    }
                    else
                    {
                        RemoveAutoLine(LineStudy.StudyTypeEnum.AutoPivotLine);
                    }
                    if (!_fromUndoRedo)
                        TrackBoolableProperties("IsAutoPivotLine", value);
                }

                OnPropertyChanged("IsAutoPivotLine");
            }
        }

        /// <summary>
        /// The candlestick settings are applied again for both colours so pattern markers refresh
        /// after smart lines are added or removed.
        /// </summary>
        private void UpdateAutoSRPToolsButtonState()
        {
            // All three are raised together because one added line can change the chart state that
            // each getter reads.
            OnPropertyChanged("IsAutoSupportLine");
            OnPropertyChanged("IsAutoResistanceLine");
            OnPropertyChanged("IsAutoPivotLine");

            // Updating bar-anchoring indicators because candlestick indicators weren't updated when auto support line added/removed 
            _candlestickManager.ApplyNewSettings(GetCandleStickColor(CandleStickColorType.Bullish));
            // Bullish settings are applied first, then bearish. Each call passes only the colour
            // for its own type.
            _candlestickManager.ApplyNewSettings(GetCandleStickColor(CandleStickColorType.Bearish));
        }

        /// <summary>
        /// Uses a deep clone of the template style, so changes to the line never alter the
        /// template. Each line gets a fresh GUID key.
        /// </summary>
        private void AddAutoLine(LineStudy.StudyTypeEnum type)
        {
            // The style is looked up by the line's study type in the last applied template's
            // drawing styles, so each smart line type has its own template style.
            var style = LastTemplate.AppDrawingsStyle.GetStyleByType(type).DeepCloneBySerialization(BaseStyleSetting.KnownTypes);
            string lineStudyKey = System.Guid.NewGuid().ToString();
            // The line is created with the style colour, and ApplySettingsToAutoLine below sets
            // the same stroke again together with the other settings.
            LineStudy ls = StockChartX.CreateLineStudy(type, lineStudyKey, SolidColorBrushCache.GetBrush(style.Color));
            // The pip size comes from the data manager for the current Symbol. Only support and
            // resistance lines use it, and only when it is nonzero.
            ApplySettingsToAutoLine(ls, style, Core.GlobalCore.DataManager.GetPipSize(Symbol));
            // The coordinates are zeroed, and the smart line's own calculation places it after the
            // forced refresh.
            ls.SetXYValues(0, 0, 0, 0);
            // The refresh runs before the button state is updated, so the new line is placed
            // before the getters are reread and the candlestick settings are applied again.
            RefreshChartForce();
            UpdateAutoSRPToolsButtonState();

            try
            {
                // The analytics name replaces "Auto" with "Smart", so AutoPivotLine is reported as
                // SmartPivotLine. Any analytics failure is swallowed so it cannot block adding the
                // line.
                string featureName = type.ToString();
                // Replace changes every occurrence of "Auto", not only the leading one. For
                // example, AutoResistanceLine is reported as SmartResistanceLine.
                if (featureName.StartsWith("Auto"))
                    featureName = featureName.Replace("Auto", "Smart");
                // GetToolGroup chooses the analytics group from the study type, so each kind of
                // smart line is reported under its own group.
                AnalyticHelper.TrackFeature(GetToolGroup(type), featureName);
            }
            catch {}
        }

        /// <summary>
        /// Does nothing if either argument is null. If the line and the style are not the matching
        /// subtypes, only the common settings are applied.
        /// </summary>
        public static void ApplySettingsToAutoLine(LineStudy ls, BaseStyleSetting style, double PipSize = 0)
        {
            if (ls == null || style == null)
            {
                return;
            }

            // These common settings are applied to any line study type. A type outside the three
            // cases below gets only these, because the switch has no default branch.
            ls.Opacity = style.Opacity;
            ls.Stroke = SolidColorBrushCache.GetBrush(style.Color);
            ls.StrokeThickness = style.Thickness;
            // Smart lines are always anchored, visible and locked.
            ls.IsAnchored = true;
            ls.isLineStudyHidden = false;
            ls.IsLock = true;
            // The case is chosen by the line's own StudyType, and then both the line and the style
            // are cast. If either cast gives null, the type-specific settings are skipped.
            switch (ls.StudyType)
            {
                case LineStudy.StudyTypeEnum.AutoSupportLine:
                    var softLine = ls as AutoSupportLine;
                    var softStyle = style as AutoSupportLineStyle;
                    if (softLine != null && softStyle != null)
                    {
                        // The style's Pattern becomes the line's StrokeType, and LinesNumber
                        // becomes LineNumbers. The remaining fields are copied under the same
                        // names.
                        softLine.StrokeType = softStyle.Pattern;
                        softLine.FontSize = softStyle.FontSize;
                        softLine.ShowPrice = softStyle.ShowPrice;
                        softLine.Extended = softStyle.Extended;
                        softLine.LineNumbers = softStyle.LinesNumber;
                        softLine.MinimumDeviation = softStyle.MinimumDeviation;

                        // A pip size of 0 means it is unknown, so the line keeps its existing
                        // PipValue. Pivot lines never take a pip value.
                        if (PipSize != 0)
                            softLine.PipValue = PipSize;
                    }
                    break;
                case LineStudy.StudyTypeEnum.AutoResistanceLine:
                    var resLine = ls as AutoResistanceLine;
                    var resStyle = style as AutoResistanceLineStyle;
                    // Same as the support case: the resistance line and its style must both match
                    // their types before any specific setting is copied.
                    if (resLine != null && resStyle != null)
                    {
                        resLine.StrokeType = resStyle.Pattern;
                        resLine.FontSize = resStyle.FontSize;
                        resLine.ShowPrice = resStyle.ShowPrice;
                        resLine.Extended = resStyle.Extended;
                        resLine.LineNumbers = resStyle.LinesNumber;
                        resLine.MinimumDeviation = resStyle.MinimumDeviation;

                        // The pip rule is the same as for support lines: a zero PipSize leaves the
                        // existing PipValue in place.
                        if (PipSize != 0)
                            resLine.PipValue = (PipSize);
                    }
                    break;
                case LineStudy.StudyTypeEnum.AutoPivotLine:
                    var pivotLine = ls as AutoPivotLine;
                    var pivotStyle = style as AutoPivotLineStyle;
                    if (pivotLine != null && pivotStyle != null)
                    {
                        // Pivot lines have no Extended setting. They take ShowBetweenS1R1 instead,
                        // and their PipValue is never set here.
                        pivotLine.StrokeType = pivotStyle.Pattern;
                        pivotLine.FontSize = pivotStyle.FontSize;
                        pivotLine.ShowPrice = pivotStyle.ShowPrice;
                        pivotLine.LineNumbers = pivotStyle.LinesNumber;
                        pivotLine.MinimumDeviation = pivotStyle.MinimumDeviation;
                        pivotLine.ShowBetweenS1R1 = pivotStyle.ShowBetweenS1R1;
                    }
                    break;
            }
        }

        /// <summary>
        /// Removes every line of the given type, including lines that AddAutoLine did not create.
        /// It raises no notification itself and relies on the property setter to do that.
        /// </summary>
        private void RemoveAutoLine(LineStudy.StudyTypeEnum type)
        {
            // The keys are copied into a list first, because removing objects while enumerating
            // the collection would change it mid-loop.
            StockChartX.LineStudiesCollection.Where(ls => ls.StudyType == type)
                        .Select(ls => ls.Key)
                        .ToList()
                        .ForEach(k => StockChartX.RemoveObject(k));
            // The refresh is forced once, after all removals, and not once for each removed line.
            RefreshChartForce();
        }

        /// <summary>
        /// Reads false when there is no candlestick manager, and the setter ignores values in that
        /// case. The other pattern properties below follow this same template.
        /// </summary>
        public bool IsBearishEngulfing
        {
            get { return _candlestickManager != null && _candlestickManager.BearishEngulfing; }
            set
            {
                if (_candlestickManager == null) 
                    return;
                
                if (Equals(value, _candlestickManager.BearishEngulfing))
                    return;
                // The manager flag is changed before the undo entry and the notification, so
                // anything reacting to the notification already sees the new pattern state.
                _candlestickManager.BearishEngulfing = value;

                if( !_fromUndoRedo)
                    TrackBoolableProperties("IsBearishEngulfing",value);
                OnPropertyChanged("IsBearishEngulfing");

                // Turning off any single pattern clears the "all patterns" toggle. The
                // _skipCheckAll flag stops that setter from also clearing every other pattern.
                if (!value)
                {
                    _skipCheckAll = true;
                    // Clearing happens only when a pattern is switched off. Switching one on never
                    // sets the all-patterns toggle, even if every pattern ends up on.
                    IsAllcandlestickSelected = false;
                    _skipCheckAll = false;
                }
                else if (_settingsApplied)
                {
                    // Only enabling a pattern is reported, and only after settings are applied, so
                    // restoring saved pattern flags is not counted.
                    AnalyticHelper.TrackFeature(EFeatureGroup.Candlestick, "BearishEngulfing");
                }
            }
        }

        /// <summary>
        /// Same sequence as IsBearishEngulfing, applied to the shooting star flag on the
        /// candlestick manager.
        /// </summary>
        public bool IsBearishShootingStar
        {
            get { return _candlestickManager != null && _candlestickManager.BearishShootingStar; }
            set
            {
                if (_candlestickManager == null)
                    return;
                
                if (Equals(value, _candlestickManager.BearishShootingStar))
                    return;
                _candlestickManager.BearishShootingStar = value;

                if( !_fromUndoRedo)
                    TrackBoolableProperties("IsBearishShootingStar", value);
                OnPropertyChanged("IsBearishShootingStar");

                if (!value)
                {
                    _skipCheckAll = true;
                    IsAllcandlestickSelected = false;
                    _skipCheckAll = false;
                }
                else if (_settingsApplied)
                {
                    AnalyticHelper.TrackFeature(EFeatureGroup.Candlestick, "BearishShootingStar");
                }
            }
        }

        /// <summary>
        /// Same sequence as IsBearishEngulfing, applied to the dark cloud cover flag.
        /// </summary>
        public bool IsBearishDarkCloudCover
        {
            get { return _candlestickManager != null && _candlestickManager.BearishDarkCloudCover; }
            set
            {
                if (_candlestickManager == null)
                    return;
                
                if (Equals(value, _candlestickManager.BearishDarkCloudCover))
                    return;
                _candlestickManager.BearishDarkCloudCover = value;

                if( !_fromUndoRedo)
                    TrackBoolableProperties("IsBearishDarkCloudCover",value);
                OnPropertyChanged("IsBearishDarkCloudCover");

                if (!value)
                {
                    _skipCheckAll = true;
                    IsAllcandlestickSelected = false;

                    _skipCheckAll = false;
                }
                else if (_settingsApplied)
                {
                    AnalyticHelper.TrackFeature(EFeatureGroup.Candlestick, "BearishDarkCloudCover");
                }
            }
        }

        /// <summary>
        /// Same sequence as IsBearishEngulfing, applied to the tweezer tops flag.
        /// </summary>
        public bool IsBearishTweezerTops
        {
            get { return _candlestickManager != null && _candlestickManager.BearishTweezerTops; }
            set
            {
                if (_candlestickManager == null)
                    return;
                
                if (Equals(value, _candlestickManager.BearishTweezerTops))
                    return;
                _candlestickManager.BearishTweezerTops = value;

                if( !_fromUndoRedo)
                    TrackBoolableProperties("IsBearishTweezerTops", value);
                OnPropertyChanged("IsBearishTweezerTops");

                if (!value)
                {
                    _skipCheckAll = true;
                    IsAllcandlestickSelected = false;

                    _skipCheckAll = false;
                }
                else if (_settingsApplied)
                {
                    AnalyticHelper.TrackFeature(EFeatureGroup.Candlestick, "BearishTweezerTops");
                }
            }
        }

        /// <summary>
        /// Same sequence as IsBearishEngulfing, applied to the evening stars flag.
        /// </summary>
        public bool IsBearishEveningStars
        {
            get { return _candlestickManager != null && _candlestickManager.BearishEveningStars; }
            set
            {
                if (_candlestickManager == null)
                    return;
                
                if (Equals(value, _candlestickManager.BearishEveningStars))
                    return;
                _candlestickManager.BearishEveningStars = value;

                if( !_fromUndoRedo)
                    TrackBoolableProperties("IsBearishEveningStars", value);
                OnPropertyChanged("IsBearishEveningStars");

                if (!value)
                {
                    _skipCheckAll = true;
                    IsAllcandlestickSelected = false;

                    _skipCheckAll = false;
                }
                else if (_settingsApplied)
                {
                    AnalyticHelper.TrackFeature(EFeatureGroup.Candlestick, "BearishEveningStars");
                }
            }
        }

        /// <summary>
        /// Same sequence as IsBearishEngulfing. Bullish patterns also clear the shared all-patterns
        /// toggle when switched off.
        /// </summary>
        public bool IsBullishEngulfing
        {
            get { return _candlestickManager != null && _candlestickManager.BullishEngulfing; }
            set
            {
                if (_candlestickManager == null)
                    return;
                
                if (Equals(value, _candlestickManager.BullishEngulfing))
                    return;
                _candlestickManager.BullishEngulfing = value;

                if( !_fromUndoRedo)
                    TrackBoolableProperties("IsBullishEngulfing",value);
                OnPropertyChanged("IsBullishEngulfing");
                
                if (!value)
                {
                    // _skipCheckAll is set only around this one assignment and reset right after,
                    // so later direct changes to the all-patterns toggle act normally.
                    _skipCheckAll = true;
                    IsAllcandlestickSelected = false;

                    _skipCheckAll = false;
                }
                else if (_settingsApplied)
                {
                    // The analytics name matches the manager property name, so each pattern is
                    // reported as its own feature within the Candlestick group.
                    AnalyticHelper.TrackFeature(EFeatureGroup.Candlestick, "BullishEngulfing");
                }
            }
        }        
    }
}
