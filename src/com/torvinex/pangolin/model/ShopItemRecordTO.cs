using raksha;

namespace com.torvinex.pangolin.model
{
	public class ShopItemRecordTO : ProtoItem
	{
		public string shopItemId;
		/// <summary>DateTime.ToBinary of when the item was put in the shop.</summary>
		public long showDate;
		public int chestIndex;
	}
}
