/*
 * Plain per-NPC item flags and indices, with no behaviour attached.
 */
namespace Solvenex
{
	public class PassbyNpcStatePun
	{
		public bool isCanDropItem;

		public bool isHadDropItem;

		public bool isHadGetItem;

		public int askItemIndex;

		public int giveItemType;
	}
}
