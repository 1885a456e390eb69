using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// A sequence of tutorial phases, started when its conditions hold and not yet completed.
	/// </summary>
	public class OnboardingFlowTemplate : RakshaItem
	{
		public string id = string.Empty;

		public TutorialPhaseTemplate[] tutorialPhases = new TutorialPhaseTemplate[0];

		public StatCondition[] conditions = new StatCondition[0];

		public OnboardingFlowTemplate() {}
		public OnboardingFlowTemplate(RakshaRoot root) : base(root) {}
	}
}
