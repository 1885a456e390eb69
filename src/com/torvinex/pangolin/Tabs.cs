using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace com.torvinex.pangolin
{
	public class Tabs : MonoBehaviour
	{
		[SerializeField]
		private int activeTabIndex;

		[SerializeField]
		private List<Tab> tabs = new List<Tab>();

		private Tab activeTab
		{
			// ElementAtOrDefault returns null for an index out of range, and SetActiveTab's null
			// check handles that case.
			get { return tabs.ElementAtOrDefault(activeTabIndex); }
			// IndexOf gives -1 for a tab not in the list, which then reads back as null.
			set { activeTabIndex = tabs.IndexOf(value); }
		}

		/// <summary>
		/// A tab bar in which each Tab pairs a button with a content root and optional in and out
		/// animation sequences. Awake caches each root's ITabContent. Start wires the buttons and
		/// activates the tab at activeTabIndex while deactivating the others. A click goes through
		/// SetActiveTab, which deactivates the current tab before activating the new one. A tab
		/// with an out sequence hides its content only when that sequence completes.
		/// </summary>
		private void Awake()
		{
			foreach (var tab in tabs)
			{
				tab.Awake();
			}
		}

		private void Start()
		{
			for (int i = 0; i < tabs.Count; i++)
			{
				var tab = tabs[i];
				// tab is a fresh variable on each pass, so each listener keeps its own tab.
				tab.button.onClick.AddListener(() => { SetActiveTab(tab); });
				if (i == activeTabIndex)
				{
					tab.Activate();
				}
				else
				{
					tab.Deactivate();
				}
			}
		}

		private void SetActiveTab(Tab tab)
		{
			if (activeTab != tab)
			{
				if (activeTab != null)
				{
					activeTab.Deactivate();
				}

				activeTab = tab;
				activeTab.Activate();
			}
		}

		[System.Serializable]
		private class Tab
		{
			[SerializeField]
			internal Button button;

			[SerializeField]
			internal GameObject root;

			[SerializeField]
			private UIAnimSequence transitionOut;

			[SerializeField]
			private UIAnimSequence transitionIn;

			private Sequence currentSequence;

			private ITabContent tabContent;

			public void Awake()
			{
				tabContent = root.GetComponent<ITabContent>();
			}

			internal void Setup()
			{
				if (transitionIn)
				{
					transitionIn.PreloadSequence();
				}

				if (transitionOut)
				{
					transitionOut.PreloadSequence();
					transitionOut.Sequence.OnComplete(TransitionOutFinished);
				}
			}

			internal void Activate()
			{
				if (!root.activeSelf)
				{
					if (currentSequence != null)
					{
						// Finishes any running sequence first, with its callbacks, so two
						// sequences never drive the same tab.
						currentSequence.Complete(true);
					}

					SetContentActive();
					// The active tab's button is disabled, so clicking it again does nothing; it
					// is enabled again once deactivation finishes.
					button.interactable = false;
					if (transitionIn)
					{
						transitionIn.Reset();
						currentSequence = transitionIn.OnTriggerSequence();
					}
				}
			}

			internal void Deactivate()
			{
				if (root.activeSelf)
				{
					if (currentSequence != null)
					{
						currentSequence.Complete(true);
					}

					if (transitionOut)
					{
						transitionOut.Reset();
						currentSequence = transitionOut.OnTriggerSequence();
						// Content is hidden only after the out animation ends.
						currentSequence.OnComplete(TransitionOutFinished);
					}
					else
					{
						button.interactable = true;
						SetContentInactive();
					}
				}
			}

			private void TransitionOutFinished()
			{
				button.interactable = true;
				SetContentInactive();
			}

			private void SetContentActive()
			{
				root.SetActive(true);
				// ITabContent is looked up again each time the tab opens, instead of relying on
				// the value cached in Awake.
				tabContent = root.GetComponent<ITabContent>();
				if (tabContent != null)
				{
					tabContent.TabContentActivated();
				}
			}

			private void SetContentInactive()
			{
				root.SetActive(false);
				if (tabContent != null)
				{
					tabContent.TabContentDisabled();
				}
			}
		}
	}
}
