using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// One livery of a vehicle: the mask texture that takes the skin colours and its icon.
	/// </summary>
	public class LiveryTemplate : RakshaItem
	{
		public string mask = string.Empty;

		public string icon = string.Empty;

		public LiveryTemplate() {}
		public LiveryTemplate(RakshaRoot root) : base(root) {}
	}
}
