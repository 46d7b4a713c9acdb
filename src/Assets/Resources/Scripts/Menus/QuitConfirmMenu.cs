/// <summary>
/// Quit confirmation dialog: Yes quits the game, while No, close and fullscreen close just close
/// it; the description is localized.
/// </summary>
public class QuitConfirmMenu : YesNoMenu
{
	protected override void Awake()
	{
		base.Awake();
		FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
	}

	protected override void OnClickClose()
	{
		RaiseMenuClosed();
	}

	protected override void OnClickNo()
	{
		RaiseMenuClosed();
	}

	protected override void OnClickYes()
	{
		Game.Quit();
	}

	protected override void SetTexts()
	{
		Description.text = LocalizationManager.Instance.Get("quit.confirm.menu.description");
	}
}
