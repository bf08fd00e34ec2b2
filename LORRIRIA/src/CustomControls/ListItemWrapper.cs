/*
 * Wraps one named list entry by pairing a ListObjectType tag with a Params object of the matching
 * kind. Every public constructor first chains to the internal one to set Name and IsNew, then
 * fills Type and Params. The indicator constructors build IndicatorEx2 for Seasonality and
 * IndicatorEx for every other type. TimeFrame is not stored here; it reads and writes the time
 * frame on Params when Params is an IndicatorPropertyBase.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using LORRIRIA.Chart;
using IndicatorParameter = ModulusFE.StockChartX_IndicatorsParameters.IndicatorParameter;
using IndicatorParameters = ModulusFE.StockChartX_IndicatorsParameters.IndicatorParameters;
using LORRIRIA.Helpers;
using LORRIRIA.Indicators;
using SeriesProperty = LORRIRIA.Indicators.SeriesProperty;
using LORRIRIA.Classes;

namespace LORRIRIA.CustomControls
{
    public class ListItemWrapper
    {
        public string Name { get; set; }
        public ListObjectType Type { get; set; }
        public object Params { get; set; }
        public bool IsNew { get; set; }

        public bool ShowValues { get; set; }

        /// <summary>
        /// The getter yields null for patterns, symbol settings or any other non-indicator Params.
        /// The setter ignores both a null value and a non-indicator Params, so assigning null never
        /// clears an existing time frame.
        /// </summary>
        public IndicatorTimeFrame? TimeFrame
        {
            get
            {
                var param = Params as IndicatorPropertyBase;
                if (param == null) return null;
                return param.IndicatorTimeFrame;
            }
            set
            {
                var param = Params as IndicatorPropertyBase;
                if (param == null) return;
                if (value == null) return;
                param.IndicatorTimeFrame = value.Value;
            }
        }

        /// <summary>
        /// Internal base constructor that leaves Type at its default value and Params null, so
        /// callers outside the assembly must use a kind-specific overload.
        /// </summary>
        internal ListItemWrapper(string name, bool isNew)
        {
            Name = name;
            IsNew = isNew;
        }

        public ListItemWrapper(IndicatorParameters indicator, IEnumerable<SeriesProperty> series, string name, bool isNew)
            : this(name, isNew)
        {
            Type = ListObjectType.Indicator;
            // Seasonality needs IndicatorEx2, while every other indicator type uses IndicatorEx.
            // The overload taking IndicatorParameterEx values makes the same split.
            if (indicator.IndicatorType == ModulusFE.IndicatorType.Seasonality)
            {
                Params = new IndicatorEx2(indicator.Parameters, name, indicator.IndicatorType, series);
            }
            else
            {
                Params = new IndicatorEx(indicator.Parameters, name, indicator.IndicatorType, series);
            }
        }

        public ListItemWrapper(string name, Pattern pattern, bool isNew = false)
            : this(name, isNew)
        {
            Type = ListObjectType.Pattern;
            Params = pattern;
        }

        public ListItemWrapper(IEnumerable<object> states, IEnumerable<SeriesProperty> series, string name, ModulusFE.IndicatorType type, bool isNew = false)
            : this(name, isNew)
        {
            Type = ListObjectType.TradingIndicator;
            // The states arrive untyped and are passed unchanged to ATSIndicator, which is tagged
            // as TradingIndicator rather than Indicator.
            Params = new ATSIndicator(states, name, type, series);
        }

        public ListItemWrapper(IEnumerable<IndicatorParameterEx> indicatorParameters, IEnumerable<SeriesProperty> series, string name, ModulusFE.IndicatorType type, bool isNew = false)
            : this(name, isNew)
        {
            Type = ListObjectType.Indicator;
            if (type == ModulusFE.IndicatorType.Seasonality)
            {
                Params = new IndicatorEx2(indicatorParameters, name, type, series);
            }
            else
            {
                Params = new IndicatorEx(indicatorParameters, name, type, series);
            }
        }

        /// <summary>
        /// Buy/sell/close symbol display settings. Unlike the other overloads, this one sets Params
        /// before Type.
        /// </summary>
        public ListItemWrapper(TradingSystemSymbols param, string name, bool isNew = false) : this(name, isNew)
        {
            Params = param;
            Type = ListObjectType.TradingSymbols;
        }
    }
}
