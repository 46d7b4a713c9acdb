/*
 * Tracks a special quest that ActivateNew switches on and Disable switches off, keeping its active
 * flag only in the server save.
 */
using UnityEngine;

public class CrashQuest : SpecialQuest
{
	public bool IsActive { get; private set; }

	public void ActivateNew()
	{
		// Resets the shared flags so the quest shows as new again.
		ResetQuest();

		IsActive = true;
	}

	public void Disable()
	{
		IsActive = false;
	}
	
	public void OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
	{
		OnSave("Quest.Crash.", saverLocal, saverServer);

		saverServer.SaveItem("Quest.Crash.IsActive", IsActive);
	}

	public void OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
	{
		OnLoad("Quest.Crash.", loaderLocal, loaderServer);

		IsActive = loaderServer.LoadItem("Quest.Crash.IsActive", false);
	}
}
