/*
 * Response header message; it declares no fields of its own.
 */
using raksha;

namespace com.torvinex.pangolin.commands
{
	public class ResponseHeader : ProtoItem
	{
	}
}
