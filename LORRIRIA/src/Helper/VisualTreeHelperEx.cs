using System;
using System.Windows;
using System.Windows.Media;

namespace LORRIRIA.Helper
{
    /// <summary>
    /// Helper for navigation in the visual tree.
    /// </summary>
    public class VisualTreeHelperEx
    {
        /// <summary>
        /// find the visual child of a visual element
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static DependencyObject FindChild(DependencyObject parent, string name)
        {
            //check if the parent and name is null
            if (parent == null || String.IsNullOrEmpty(name))
            {
                // A null parent or an empty name always yields null rather than searching.
                return null;
            }

            //check if the parent matches the type and name of the uielement
            if (parent is FrameworkElement && (parent as FrameworkElement).Name == name)
                return parent;

            // Stays null when no child matches, so a leaf or an unmatched subtree returns null.
            DependencyObject result = null;
            // Applying the template first creates the template's children, so elements that live
            // only inside the template can be counted and searched.
            if (parent is FrameworkElement)
                (parent as FrameworkElement).ApplyTemplate();

            //get the parents children count
            int numOfChildren = VisualTreeHelper.GetChildrenCount(parent);

            //find through the parents children
            for (int i = 0; i < numOfChildren; i++)
            {
                //get the child
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                //set the result
                result = FindChild(child, name);
                //check result 
                if (result != null)
                    break;
            }
            // Depth-first search: the first match in child order wins, and the parent itself is
            // checked before its children.
            return result;
        }//EoM

    }//eoc

}
