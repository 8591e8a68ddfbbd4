/*
 * Holds a position in a tree, from a continent down to one item, together with the TreeNode it
 * belongs to. Each constructor fills one more level. Fields that are not passed keep 0, an empty
 * string or null, so these defaults show how deep the position goes.
 */
using System.Windows.Forms;

namespace Gatherbook {
	public class GatherPos {
		public int continent = 0;
		public int zone = 0;
		public string gatherable = "";
		public ItemData	item = null;
		public TreeNode node = null;
		
		public GatherPos(	int	continent,
							TreeNode	node) {
			this.continent = continent;
			this.node = node;
		}
		
		public GatherPos(	int	continent,
							int zone,
							TreeNode	node) {
			this.continent = continent;
			this.zone = zone;
			this.node = node;
		}

		public GatherPos(	int	continent,
							int zone,
							string gatherable,
							TreeNode	node) {
			this.continent = continent;
			this.zone = zone;
			this.gatherable = gatherable;
			this.node = node;
		}

		public GatherPos(	int	continent,
							int zone,
							string gatherable,
							ItemData item,
							TreeNode	node) {
			this.continent = continent;
			this.zone = zone;
			this.gatherable = gatherable;
			this.item = item;
			this.node = node;
		}
	}
}
