// Stand-in for the WPF Toolkit's System.Windows.Controls.Input.Toolkit, which no package registry serves:
// the delegate that decides whether an item matches the text typed into an auto-complete box.
namespace System.Windows.Controls
{
    public delegate bool AutoCompleteFilterPredicate<T>(string search, T item);
}
