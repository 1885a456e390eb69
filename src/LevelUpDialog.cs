using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The level-up alert. Level-ups wait in LevelEventQueue; an open alert takes all of them at its
/// start and shows the level reached, so later queued steps find the queue empty.
/// </summary>
public class LevelUpDialog : BaseDialog
{
    public struct LevelEvent
    {
        public int FromLevel;
        public int ToLevel;
    }

    public static readonly Queue<LevelEvent> LevelEventQueue = new Queue<LevelEvent>();

    [SerializeField]
    private Text levelText;

    [SerializeField]
    private ButtonSymbol okButton;

    protected override void Start()
    {
        base.Start();

        int toLevel = 0;
        while (LevelEventQueue.Count > 0)
        {
            toLevel = Mathf.Max(toLevel, LevelEventQueue.Dequeue().ToLevel);
        }
        if (levelText != null)
        {
            levelText.text = toLevel.ToString();
        }
        if (okButton != null)
        {
            okButton.SetOnClick(Close);
        }
    }
}
