using com.torvinex.pangolin.config;

/// <summary>
/// The dialog of one phase of an onboarding flow (the phase's uiPrefab). Closing a phase that
/// saves (a checkpoint, or the flow's last phase) marks the flow completed on the profile, so it
/// is not started again.
/// </summary>
public class TutorialPhaseDialog : BaseDialog
{
    private OnboardingFlowTemplate flow;
    private bool save;

    public virtual void Init(OnboardingFlowTemplate flow, TutorialPhaseTemplate phase, bool save)
    {
        this.flow = flow;
        this.save = save;
    }

    public override void Close()
    {
        if (!IsClosed && save && flow != null && App.Instance.Profile != null)
        {
            App.Instance.Profile.CompleteOnboardingFlow(flow);
            save = false;
        }
        base.Close();
    }
}
