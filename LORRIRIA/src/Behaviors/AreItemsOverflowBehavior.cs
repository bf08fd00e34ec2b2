/*
 * Two WPF behaviors attached to a ToolBar keep an attached bool, AreItemsOverflow, on that
 * toolbar. The flag says whether every item not marked with SkipOverflowCheck has been moved into
 * the overflow panel. Both behaviors recompute the flag when they attach, on SourceUpdated and on
 * SizeChanged. The second behavior also recomputes when the item container generator changes
 * status, and it reads the generated containers when the items come from ItemsSource. Each class
 * registers its own attached properties under the same names but with a different owner type, so a
 * value set through one class is not visible through the other.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace LORRIRIA.Behaviors
{
    public class AreItemsOverflowBehavior : Behavior<ToolBar>
    {
        /// <summary>
        /// Written onto the toolbar itself and read by other code or bindings; it stays false until
        /// the first update runs.
        /// </summary>
        public static readonly DependencyProperty AreItemsOverflowProperty =
            DependencyProperty.RegisterAttached("AreItemsOverflow", typeof(bool), typeof(AreItemsOverflowBehavior),
                                                new PropertyMetadata(false));

        /// <summary>
        /// Set on an individual toolbar item to leave it out of the check, for example an item that
        /// is always visible.
        /// </summary>
        public static readonly DependencyProperty SkipOverflowCheckProperty = DependencyProperty.RegisterAttached("SkipOverflowCheck", typeof(bool), typeof(AreItemsOverflowBehavior), new PropertyMetadata(false));

        public static void SetAreItemsOverflow(DependencyObject element, bool value)
        {
            element.SetValue(AreItemsOverflowProperty, value);
        }

        public static bool GetAreItemsOverflow(DependencyObject element)
        {
            return (bool) element.GetValue(AreItemsOverflowProperty);
        }

        public static void SetSkipOverflowCheck(DependencyObject element, bool value)
        {
            element.SetValue(SkipOverflowCheckProperty, value);
        }

        public static bool GetSkipOverflowCheck(DependencyObject element)
        {
            return (bool)element.GetValue(SkipOverflowCheckProperty);
        }

        protected override void OnAttached()
        {
            AssociatedObject.SourceUpdated += ToolBarOnSourceUpdated;
            AssociatedObject.SizeChanged += AssociatedObjectOnSizeChanged;
            // Computes a value right away, so the flag is correct before any size or source event
            // arrives.
            UpdateAreItemsOverflow();

            base.OnAttached();
        }

        void AssociatedObjectOnSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            UpdateAreItemsOverflow();
        }

        protected override void OnDetaching()
        {
            // Removes exactly the handlers added in OnAttached, so the toolbar no longer calls
            // into a detached behavior.
            AssociatedObject.SourceUpdated -= ToolBarOnSourceUpdated;
            AssociatedObject.SizeChanged -= AssociatedObjectOnSizeChanged;

            base.OnDetaching();
        }

        void ToolBarOnSourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs dataTransferEventArgs)
        {
            UpdateAreItemsOverflow();
        }

        void UpdateAreItemsOverflow()
        {
            // Starts at true, and the first counted item that is still on the main panel turns it
            // false. An empty toolbar, or one where every item is skipped, therefore reports true.
            // For example, with three items where one is skipped and the other two are overflow
            // items, the result stays true.
            bool result = true;
            // The query casts every entry of Items to DependencyObject, so the toolbar's items
            // must be elements; a plain data item would throw InvalidCastException here.
            foreach (var d in from DependencyObject d in AssociatedObject.Items where !GetSkipOverflowCheck(d) where !ToolBar.GetIsOverflowItem(d) select d)
            {
                result = false;
                break;
            }
            SetAreItemsOverflow(AssociatedObject, result);
        }
    }

    /// <summary>
    /// A variant that also supports ItemsSource-bound toolbars by checking generated containers,
    /// and that reports false for an empty toolbar instead of true.
    /// </summary>
    public class AreItemsOverflowBehavior2 : Behavior<ToolBar>
    {
        public static readonly DependencyProperty AreItemsOverflowProperty = DependencyProperty.RegisterAttached("AreItemsOverflow", typeof(bool), typeof(AreItemsOverflowBehavior2), new PropertyMetadata(false));

        public static readonly DependencyProperty SkipOverflowCheckProperty = DependencyProperty.RegisterAttached("SkipOverflowCheck", typeof(bool), typeof(AreItemsOverflowBehavior2), new PropertyMetadata(false));

        public static void SetAreItemsOverflow(DependencyObject element, bool value)
        {
            element.SetValue(AreItemsOverflowProperty, value);
        }

        public static bool GetAreItemsOverflow(DependencyObject element)
        {
            return (bool)element.GetValue(AreItemsOverflowProperty);
        }

        public static void SetSkipOverflowCheck(DependencyObject element, bool value)
        {
            element.SetValue(SkipOverflowCheckProperty, value);
        }

        public static bool GetSkipOverflowCheck(DependencyObject element)
        {
            return (bool)element.GetValue(SkipOverflowCheckProperty);
        }

        protected override void OnAttached()
        {
            AssociatedObject.SourceUpdated += ToolBarOnSourceUpdated;
            AssociatedObject.SizeChanged += AssociatedObjectOnSizeChanged;
            // Before generation finishes, ContainerFromItem returns nothing useful, so this event
            // triggers a second pass once the containers exist.
            AssociatedObject.ItemContainerGenerator.StatusChanged += ItemContainerGeneratorOnStatusChanged;
            UpdateAreItemsOverflow();

            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            AssociatedObject.SourceUpdated -= ToolBarOnSourceUpdated;
            AssociatedObject.SizeChanged -= AssociatedObjectOnSizeChanged;
            AssociatedObject.ItemContainerGenerator.StatusChanged -= ItemContainerGeneratorOnStatusChanged;

            base.OnDetaching();
        }

        void AssociatedObjectOnSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            UpdateAreItemsOverflow();
        }

        void ToolBarOnSourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs dataTransferEventArgs)
        {
            UpdateAreItemsOverflow();
        }

        void ItemContainerGeneratorOnStatusChanged(object sender, System.EventArgs eventArgs)
        {
            UpdateAreItemsOverflow();
        }

        void UpdateAreItemsOverflow()
        {
            // With no items there is nothing in overflow, so the flag is forced to false. Without
            // this, the All call below would return true for the empty list.
            if (AssociatedObject.Items.Count == 0)
            {
                SetAreItemsOverflow(AssociatedObject, false);
                return;
            }

            // When ItemsSource is set, Items holds data objects, and the overflow flag lives on
            // their generated containers instead.
            var isItemsSource = AssociatedObject.ItemsSource != null;

            var containers = new System.Collections.Generic.List<DependencyObject>();
            if (isItemsSource)
            {
                // If the containers are not generated yet, the list stays empty, and the result
                // below comes out true until StatusChanged triggers another pass.
                if(AssociatedObject.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                {
                    // Items whose container has not been created yet are dropped instead of being
                    // counted as visible.
                    containers = (from object item in AssociatedObject.Items 
                                  let container = AssociatedObject.ItemContainerGenerator.ContainerFromItem(item) 
                                  where container != null 
                                  select container).ToList();
                }
            }
            else
            {
                // Without ItemsSource, the items are the elements themselves; Cast throws if any
                // item is not a DependencyObject.
                containers.AddRange(AssociatedObject.Items.Cast<DependencyObject>());
            }
            

            // Skipped containers are excluded, and All returns true on an empty sequence. For
            // example, two containers where one is skipped and the other has IsOverflowItem true
            // give true.
            var result = containers.Where(c => !GetSkipOverflowCheck(c)).All(ToolBar.GetIsOverflowItem);
            SetAreItemsOverflow(AssociatedObject, result);
        }
    }
}
