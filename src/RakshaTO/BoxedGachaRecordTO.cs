using raksha;

namespace RakshaTO
{
	/// <summary>
	/// How many times each box of a boxed-gacha chest has been opened.
	/// </summary>
	public class BoxedGachaRecordTO : ProtoItem
	{
		public string chestId;
		public BoxedGachaRecordKeyCountTO[] openedBoxKeys = new BoxedGachaRecordKeyCountTO[0];
	}
}
