/*
 * Base panel for one timed box. It stores the box info and index given by Init and shows either a
 * progress bar while the box opens or a claim button once it is ready. It raises
 * ButtonClaimClicked or ButtonCheatClicked with itself as the sender. Refresh reads BoxInfo, so
 * Init must come first. AnimateFlyingReward has an empty body here, so only overrides animate
 * anything.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BaseTimeBoxesMenuPanel : MonoBehaviour
{
	public event Action<BaseTimeBoxesMenuPanel> ButtonClaimClicked = delegate { };
	public event Action<BaseTimeBoxesMenuPanel> ButtonCheatClicked = delegate { };


	[SerializeField] private SectionSelector bottomSectionSelector;
	[SerializeField] private PrefabInstance progressBarInstance;
	[SerializeField] private Button buttonClaim;
	[SerializeField] private TextV2 textClaim;

	private ProgressBar progressBar;
	private int index;

	public TimeBoxInfo BoxInfo { get; private set; }
	protected Button ButtonClaim { get { return buttonClaim; } }
	protected int Index { get { return index; } }

	private ProgressBar ProgressBar
	{
		get
		{
			// The instance is fetched once and cached, and the transparent background is set only
			// on that first access. Awake calls this getter, so the bar is created there.
			if (progressBar == null)
			{
				progressBar = progressBarInstance.GetInstance<ProgressBar>();
				progressBar.IsTransparentBackground = true;
			}

			return progressBar;
		}
	}

	protected virtual void Awake()
	{
		buttonClaim.onClick.AddListener(OnButtonClaimClicked);
		ProgressBar.CheatButtonClicked += OnButtonCheatClicked;
		textClaim.text = LocalizationManager.Instance.Get("quest.claim");
	}

	public virtual void Init(TimeBoxInfo boxInfo, int index)
	{
		BoxInfo = boxInfo;
		this.index = index;
	}

	public virtual void Refresh()
	{
		// Any other state leaves the section and bar as they were.
		switch (BoxInfo.State)
		{
			case TimeBoxes.BoxState.Opening:
				bottomSectionSelector.ActiveSectionIndex = 0;
				// Progress is the fraction of time elapsed. For example, a Duration of 10 min with
				// 4 min left gives 1 - 4/10 = 0.6.
				ProgressBar.Progress = 1.0f - (float)BoxInfo.TimeRemaining.Ticks / (float)BoxInfo.Duration.Ticks;
				ProgressBar.Text = TimeUtils.GetDurationText(BoxInfo.TimeRemaining, 2);
				break;

			case TimeBoxes.BoxState.ReadyToClaim:
				bottomSectionSelector.ActiveSectionIndex = 1;
				break;
		}
	}

	protected virtual void OnButtonClaimClicked()
	{
		ButtonClaimClicked(this);
	}

	private void OnButtonCheatClicked()
	{
		ButtonCheatClicked(this);
	}

	public virtual void AnimateFlyingReward(QuestReward reward) { }
}
