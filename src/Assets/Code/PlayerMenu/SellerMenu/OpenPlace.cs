// Where a reward is shown opened (a seller's slot, a chest): the light behind it tells its kind -
// magenta for a rare one, blue for a car part, white for the rest (the colors of the item backgrounds).
public static class OpenPlace
{
    public static UnityEngine.Sprite GetLightSprite(Reward reward, SpriteHolder spriteHolderLights)
    {
        return spriteHolderLights.GetSprite(GetLightName(reward));
    }

    private static string GetLightName(Reward reward)
    {
        switch (reward.RewardType)
        {
            case ChestPlace.ChestType.Items:
                return reward.Item.Type == ItemType.RareItem ? "Magenta" : "White";
            case ChestPlace.ChestType.CarPart:
                return reward.CarPart.Type == ItemType.RareItem ? "Magenta" : "Blue";
            default:
                return "White";
        }
    }
}
