/*
 * On Loaded of a submenu item, finds a child Border named GlyphPanel through the helper search and
 * makes its background transparent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;
using LORRIRIA.Helper;

namespace LORRIRIA.Behaviors
{
    internal class MenuItemBlackSquareFixBehavior : Behavior<MenuItem>
    {
        public const string GlyphPanelName = "GlyphPanel";

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += AssociatedObjectOnLoaded;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.Loaded -= AssociatedObjectOnLoaded;
        }

        private void AssociatedObjectOnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Items with other roles are skipped but stay subscribed, so they are checked again on
            // their next Loaded.
            if(AssociatedObject.Role != MenuItemRole.SubmenuItem)
            {
                return;
            }

            var glyph = VisualTreeHelperEx.FindChild(AssociatedObject, GlyphPanelName) as Border;
            if(glyph == null)
            {
                return;
            }

            glyph.Background = Brushes.Transparent;
            // Unsubscribed only after the border is found and painted; if it is not found, the
            // handler runs again on later Loaded events.
            AssociatedObject.Loaded -= AssociatedObjectOnLoaded;
        }
    }

}
