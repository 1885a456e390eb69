using raksha;

namespace com.torvinex.network.proto
{
	/// <summary>Says which service a message is for and whose it is; answered with a status.</summary>
	public class ClientServerMessageHeader : ProtoItem
	{
		public string service = "";
		public string clide = "";
		public string cinta = "";
		public int status;
	}

	/// <summary>What goes over HTTP each way: the header and a batch's bytes.</summary>
	public class ClientServerMessage : ProtoItem
	{
		public ClientServerMessageHeader header;
		public byte[] payload = new byte[0];
	}
}
