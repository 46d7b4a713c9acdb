/// <summary>
/// Holds the new and panel-appearance flags shared by the special quests, and ResetQuest re-arms
/// both. OnSave and OnLoad keep them in the server save under a caller-given prefix. When the keys
/// are absent, the quest loads as new and not yet shown.
/// </summary>
public class SpecialQuest
{
	public bool IsNew { get; protected set; }

	public bool DidAppearOnQuestsPanel { get; private set; }

	public void ResetQuest()
	{
		IsNew = true;
		DidAppearOnQuestsPanel = false;
	}

	public void RemoveNewState()
	{
		IsNew = false;
	}

	public void SetAppearedOnQuestsPanel()
	{
		DidAppearOnQuestsPanel = true;
	}

	public void OnSave(string prefix, SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
	{
		saverServer.SaveItem(prefix + "IsNew", IsNew);
		saverServer.SaveItem(prefix + "DidAppearOnQuestsPanel", DidAppearOnQuestsPanel);
	}

	public void OnLoad(string prefix, SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
	{
		IsNew = loaderServer.LoadItem(prefix + "IsNew", true);
		DidAppearOnQuestsPanel = loaderServer.LoadItem(prefix + "DidAppearOnQuestsPanel", false);
	}
}
