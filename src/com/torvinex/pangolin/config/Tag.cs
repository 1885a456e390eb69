using com.torvinex.sharedlang;
using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Groups player buffs (e.g. the timed boost). Tags are equal when their ids are, so a tag
	/// still matches after the config is reloaded into new instances.
	/// </summary>
	public class Tag : RakshaItem
	{
		public string id = string.Empty;

		public string desc_id = string.Empty;

		[JsonFx.Json.JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public Translation desc
		{
			get { return GetDb<LangConfig>().GetTranslationById(desc_id); }
		}

		/// <summary>
		/// Resources path of the icon sprite.
		/// </summary>
		public string icon = string.Empty;

		public Tag() {}
		public Tag(RakshaRoot root) : base(root) {}

		public override bool Equals(object obj)
		{
			var other = obj as Tag;
			return other != null && other.id == id;
		}

		public override int GetHashCode()
		{
			return id == null ? 0 : id.GetHashCode();
		}

		public static bool operator ==(Tag a, Tag b)
		{
			return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
		}

		public static bool operator !=(Tag a, Tag b)
		{
			return !(a == b);
		}
	}
}
