using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// The livery and specular texture paths that tint a weapon.
	/// </summary>
	public class WeaponColorsTemplate : RakshaItem
	{
		public string Livery = string.Empty;

		public string Specular = string.Empty;

		public WeaponColorsTemplate() {}
		public WeaponColorsTemplate(RakshaRoot root) : base(root) {}
	}
}
