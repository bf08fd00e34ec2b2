/*
 * Enums for building chained comparison rules: EConditionTypes picks the comparison and
 * ENextActionTypes how one rule joins the next, with Description attributes holding the display
 * text.
 */
using System.ComponentModel;

namespace LORRIRIA.Classes
{
    public enum ENextActionTypes
    {
        [Description("-")]
        Non,
        [Description("OR")]
        OR,
        [Description("AND")]
        AND
    }

    public enum EConditionTypes
    {
        [Description("Equals")]
        Equals,
        [Description("Not equals")]
        NotEquals,
        [Description("Greater(>)")]
        Greater,
        [Description("Less(<)")]
        Less,
        [Description("Greater or equals(>=)")]
        GreaterOrEquals,
        [Description("Less or equals(<=)")]
        LessOrEquals,
        /// <summary>
        /// Shown to users as Crossover, so its display text differs from the member name.
        /// </summary>
        [Description("Crossover")]
        Intersects
    }
}
