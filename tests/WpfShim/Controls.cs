// Test-only stand-in for WPF's PresentationFramework (see the project file): the types that the
// tested classes name in their signatures, with no behaviour.
namespace System.Windows.Controls
{
    public class UserControl
    {
    }
}
