/*
 * An empty ProtoItem that CMSService takes as its batch request header type.
 */
using raksha;

namespace com.torvinex.cms
{
	public class BatchRequestHeader : ProtoItem
	{
	}
}
