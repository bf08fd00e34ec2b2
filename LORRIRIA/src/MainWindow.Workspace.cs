/*
 * Private sort orders for MainWindow: by time frame or by creation time, each ascending or
 * descending.
 */
namespace LORRIRIA
{
    public partial class MainWindow
    {
        private enum CompareType
        {
            TimeFrameASC = 0,
            TimeFrameDesc = 1,
            DateTimeCreationASC = 2,
            DateTimeCreationDESC = 3
        }
    }
}
