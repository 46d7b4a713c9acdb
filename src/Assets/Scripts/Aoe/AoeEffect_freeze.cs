/// <summary>
/// Only on the first target update, every unit in the area gets a zone freeze lasting the nitrogen
/// item's upgraded Duration parameter.
/// </summary>
public class AoeEffect_freeze : AoeEffectEvents {
    protected override void OnTargetsUpdated(AoeObject aoe, bool firstTime) {
        base.OnTargetsUpdated(aoe, firstTime);
        if (!firstTime) {
            return;
        }

        foreach (var fired in aoe.TargetsInArea) {
            GameController.Instance.FreezeManager.AddZoneFreeze(fired, BattleItemUpgradeManager.Instance.GetParameterValue(CreatureTemplate.CreatureType.item_nitrogen, BattleItemUpgradeManager.UpgradeType.Duration));
        }
    }
}
