using UnityEngine;

/// <summary>
/// Bandits' Bill on the roof of their truck: shoots the humans ahead while the truck lets him (SetShouldEngage);
/// the truck waits for his shot to end (State) before it moves, and he shouts when the truck lets its bandits out.
/// </summary>
public class BanditBillBehaviour : BillBehaviour
{
	private FxBalloon balloon;

	public void InitBandit(UnitTeam team, CreatureTemplate.CreatureType banditType, BattleUnit unit)
	{
		InitShooter(team, banditType, unit);
	}

	public void SpawnBalloon(UnitReplics.ReplicType replicType, bool ignoreCooldown = false)
	{
		if (balloon != null || !FxBalloon.CanSpawnBalloon(ignoreCooldown))
			return;

		string replic = UnitReplics.Instance.GetReplic(replicType);
		if (string.IsNullOrEmpty(replic))
			return;

		balloon = Instantiate(GameController.Instance.BattleEffects.FxBalloon);
		balloon.transform.SetParent(BattleUnit.SpriteContainer.transform, false);
		balloon.transform.localPosition = new Vector3(0, CreaturesOffsets.GetSpawnBarOffset(CreatureType), -0.01f);
		balloon.Text = replic;
	}
}
