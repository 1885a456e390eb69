using com.torvinex.sharedlang;
using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// A paint job. liveries is a bit mask over LiverySlot (bit 1 &lt;&lt; slot) of the liveries it
	/// fits; colours are primary, detail and trim (one colour fills all three).
	/// </summary>
	public class SkinConfig : RakshaItem
	{
		public string id = string.Empty;

		public string name_id = string.Empty;

		[JsonFx.Json.JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public Translation name
		{
			get { return GetDb<LangConfig>().GetTranslationById(name_id); }
		}

		public int liveries;

		public ColorTemplate[] colours = new ColorTemplate[0];

		public float brightness;

		/// <summary>
		/// Unlocked for every player without being earned.
		/// </summary>
		public bool autoUnlock;

		public SkinConfig() {}
		public SkinConfig(RakshaRoot root) : base(root) {}
	}
}
