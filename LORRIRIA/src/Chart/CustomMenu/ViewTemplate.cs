/*
 * Names the layouts a custom menu item can use, from plain commands and checkboxes to pickers for
 * symbol, timeframe, color and thickness.
 */
namespace LORRIRIA.Chart.CustomMenu
{
    public enum ViewTemplate
    {
        None,
        Commands,
        CheckBoxes,
        Symbol,
        Timeframe,
        ChartType,
        AtsDeploy,
        News,
        ObjectTemplate,
        LinePattern,
        Color,
        Thickness,
        SubCommands,
        SelectAllMenuItem
    }
}
