/*
 * Tree node contract with a parent, a child collection and a container flag.
 */
using System.Collections.Generic;

namespace LORRIRIA.Behaviors {
	public interface IItem {
		bool IsContainer { get;}
		ICollection<IItem> Children { get; set; }
		IItem Parent { get; set; }
	}
}
