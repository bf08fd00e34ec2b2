// Test-only stand-in for WPF's PresentationFramework (see the project file): the types that the
// tested classes name in their signatures or derive from, with no behaviour.
namespace System.Windows.Controls
{
    public class Control
    {
    }

    public class UserControl : Control
    {
    }
}
