/*
 * Inspector attribute carrying a display name, optional tooltip and horizontal spacing; the
 * shorter constructor passes zero spacing.
 */
using UnityEngine;

namespace I2 {
	public class RenameAttribute : PropertyAttribute {

		public readonly string Name;
		public readonly string Tooltip;
		public readonly int HorizSpace;

		public RenameAttribute(int hspace, string name, string tooltip = null) {
			this.Name = name;
			this.Tooltip = tooltip;
			this.HorizSpace = hspace;
		}

		public RenameAttribute(string name, string tooltip = null)
			: this(0, name, tooltip) { }
	}
}
