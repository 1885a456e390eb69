using UnityEngine;

namespace com.torvinex.pangolin
{
	/// <summary>
	/// Interface of a content inside a tab view that needs notification when it goes active or inactive
	/// </summary>
	public interface ITabContent
	{
		/// <summary>
		/// The content is activated, usually after the tab view was deactivated and initialized again.
		/// </summary>
		void TabContentActivated();

		/// <summary>
		/// The content was actuall disabled, but not destroyed inside the tab view.
		/// </summary>
		void TabContentDisabled();
	}
}
