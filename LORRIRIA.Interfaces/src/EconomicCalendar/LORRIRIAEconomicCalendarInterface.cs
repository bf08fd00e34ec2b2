/*
 * Defines the enumerations used to describe economic calendar events: categories, order states,
 * countries, the comparison baseline and the direction of an outcome. Most members carry a
 * DescriptionAttribute, readable through reflection, holding a display label that can contain
 * spaces and punctuation a member name cannot. Apart from ECCompareTo, numeric values follow
 * declaration order from zero, so inserting or reordering members shifts every later value.
 */
using System;
using System.ComponentModel;


namespace LORRIRIA.Interfaces.EconomicCalendar
{
    /// <summary>
    /// Serialized enums are stored as their underlying integers, so member order here is part of
    /// the stored form.
    /// </summary>
    [Serializable]
    public enum ECEconomicEventCategory
    {
        /// <summary>
        /// Values run from CentralBanks = 0 to ManufacturingSector = 24; for example,
        /// LiquidityAndBalance is labelled "Liquidity &amp; Balance".
        /// </summary>
        [Description("Central Banks")] CentralBanks,
        [Description("Liquidity & Balance")] LiquidityAndBalance,
        [Description("Industrial & Non-Industrial Activity")] IndustrialAndNonIndustrialActivity,
        [Description("Holidays")] Holidays,
        [Description("Consumption & Inflation")] ConsumptionAndInflation,
        [Description("Confidence Indices")] ConfidenceIndices,
        [Description("Employment")] Employment,
        [Description("Interest Rates")] InterestRates,
        [Description("Government")] Government,
        [Description("Current")] Current,
        [Description("Monetary")] Monetary,
        [Description("Inflation")] Inflation,
        [Description("Inflation Ratios")] InflationRatios,
        [Description("GDP")] Gdp,
        [Description("Growth")] Growth,
        [Description("Trade")] Trade,
        [Description("Housing")] Housing,
        [Description("Labor")] Labor,
        [Description("Economic Activity")] EconomicActivity,
        [Description("Prices")] Prices,
        [Description("Surveys")] Surveys,
        [Description("External Sector")] ExternalSector,
        [Description("Earnings")] Earnings,
        [Description("Money Markets")] MoneyMarkets,
        [Description("Manufacturing Sector")] ManufacturingSector
    }

    [Serializable]
    public enum ECEconomicEventOrderState
    {
        /// <summary>
        /// WaitForEvent is 0, so a default-initialized value of this type reads as WaitForEvent.
        /// </summary>
        [Description("Wait For Event")] WaitForEvent,
        [Description("Wait For Fill")] WaitForFill,
        [Description("Filled")] Filled,
        [Description("Canceled")] Canceled
    }

    public enum ECCountryCode
    {
        /// <summary>
        /// All members but EMU are two-letter codes; AR is 0 and the default value.
        /// </summary>
        [Description("Argentina")] AR,
        [Description("Australia")] AU,
        [Description("Austria")] AT,
        [Description("Belgium")] BE,
        [Description("Brazil")] BR,
        [Description("Canada")] CA,
        [Description("Chile")] CL,
        [Description("China")] CN,
        [Description("Colombia")] CO,
        [Description("Czech Republic")] CZ,
        [Description("Denmark")] DK,
        [Description("European Monetary Union")] EMU,
        [Description("Finland")] FI,
        [Description("France")] FR,
        [Description("Germany")] DE,
        [Description("Greece")] GR,
        [Description("Hong Kong SAR")] HK,
        [Description("Hungary")] HU,
        [Description("Iceland")] IS,
        [Description("India")] IN,
        [Description("Indonesia")] ID,
        [Description("Ireland")] IE,
        [Description("Italy")] IT,
        [Description("Japan")] JP,
        [Description("Mexico")] MX,
        [Description("Netherlands, The")] NL,
        [Description("New Zealand")] NZ,
        [Description("Norway")] NO,
        [Description("Poland")] PL,
        [Description("Portugal")] PT,
        [Description("Romania")] RO,
        [Description("Russia")] RU,
        [Description("Singapore")] SG,
        [Description("Slovakia")] SK,
        [Description("South Africa")] ZA,
        [Description("South Korea")] KR,
        [Description("Spain")] ES,
        [Description("Sweden")] SE,
        [Description("Switzerland")] CH,
        [Description("Turkey")] TR,
        [Description("United Kingdom")] UK,
        [Description("United States")] US
    }

    [Serializable]
    public enum ECCompareTo
    {
        /// <summary>
        /// Values are pinned explicitly, so they stay fixed even if members are reordered;
        /// Historical is the default.
        /// </summary>
        Historical = 0,
        Manual = 1
    }

    public enum ECEconomicEventRelativity
    {
        /// <summary>
        /// None is 0 and the default; these members carry no Description attribute.
        /// </summary>
        None,
        Better,
        Worst
    }
}
