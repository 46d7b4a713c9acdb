/*
 * Marks a behaviour as inside the clickable zone, once, when its x lies strictly between the base
 * edges moved inward by half the scroller's elastic zone, and raises an event at that moment. It
 * does nothing if the behaviour is already marked, if the controller, either team or either base
 * is missing, or if a unit has no creature.
 */
using UnityEngine;


public static class PositionChecker
{
    public static void CheckBehaviourInClicableZoneLocating(CommonBehaviour behaviour)
    {
        if (behaviour.InClickableZone)
            return;

        if (GameController.Instance == null)
            return;

        if (GameController.Instance.LeftTeam == null || GameController.Instance.LeftTeam.Base == null)
            return;

        if (GameController.Instance.RightTeam == null || GameController.Instance.RightTeam.Base == null)
            return;

        var unit = behaviour as CommonUnitBehaviour;
        if (unit != null && unit.Creature == null)
            return;

        const float baseEdgeRight = 384;
        const float baseEdgeLeft = -382;

        float unitPosX = behaviour.XZ.x;

        // For example, a half elastic zone of 100 gives the open range from -282 to 284.
        float baseStartRight = baseEdgeLeft + GameController.Instance.Scroller.HalfElasticZoneSize;
        float baseStartLeft = baseEdgeRight - GameController.Instance.Scroller.HalfElasticZoneSize;

        bool inClickableZone = (baseStartRight < unitPosX) && (unitPosX < baseStartLeft);

        if (inClickableZone)
        {
            behaviour.InClickableZone = true;

            Events.Instance.EnteredInClickableZone(behaviour);
        }
    }
}
