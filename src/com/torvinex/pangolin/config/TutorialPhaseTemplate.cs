using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// One step of an onboarding flow: a dialog prefab shown once the UI is in requiredUIState
	/// (None: at once). A checkpoint saves the flow's progress.
	/// </summary>
	public class TutorialPhaseTemplate : RakshaItem
	{
		public string id = string.Empty;

		public UIStates requiredUIState;

		/// <summary>
		/// Resources path of the TutorialPhaseDialog prefab.
		/// </summary>
		public string uiPrefab = string.Empty;

		public bool IsCheckpoint;

		public TutorialPhaseTemplate() {}
		public TutorialPhaseTemplate(RakshaRoot root) : base(root) {}
	}
}
