/*
 * An empty ProtoItem that CMSService takes as its per-response header type.
 */
using raksha;

namespace com.torvinex.cms
{
	public class ResponseHeader : ProtoItem
	{
	}
}
