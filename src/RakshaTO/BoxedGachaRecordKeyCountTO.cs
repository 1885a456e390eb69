/*
 * Pairs a box key with how often it was opened, within BoxedGachaRecordTO.
 */
using raksha;

namespace RakshaTO
{
	public class BoxedGachaRecordKeyCountTO : ProtoItem
	{
		public string boxKey;
		public int count;
	}
}
