/*
 * An empty ProtoItem that CMSService takes as its batch response header type.
 */
using raksha;

namespace com.torvinex.cms
{
	public class BatchResponseHeader : ProtoItem
	{
	}
}
