/*
 * Choices after a save conflict: replace one or all, rename, skip, or cancel.
 */
namespace LORRIRIA.Windows
{
    public enum SaveFileResult
    {
        Replace,
        ReplaceAll,
        Rename,
        Skip,
        Cancel
    }
}
