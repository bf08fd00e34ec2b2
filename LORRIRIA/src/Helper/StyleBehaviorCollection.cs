/*
 * Ordered list of Behavior objects that adds nothing beyond the base Collection.
 */
using System.Collections.ObjectModel;
using System.Windows.Interactivity;
using System.Windows;

namespace LORRIRIA.Helper
{
	public class StyleBehaviorCollection : Collection<Behavior>
	{
		public StyleBehaviorCollection() : base()
		{ 
		} 
	}
}
