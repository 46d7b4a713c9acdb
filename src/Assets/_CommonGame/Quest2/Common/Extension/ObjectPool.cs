/*
 * A pool of PutItemPanel objects. Before going back into the pool, a currency-mode panel gets the
 * common panel and icon background colors restored.
 */
using UnityEngine;
using UnityEngine.UI;

public class PutItemPanelPool : ObjectPool<PutItemPanel>
{
    public override void ReturnObject(PutItemPanel t)
    {
        if (t.ItemObject.Mode == PutItemPanel.CollectableItemsWrapper.WrapperMode.Currency)
        {
            Image bg = t.gameObject.GetComponent<Image>();
            bg.color = Colors.PutItemPanelColors[Colors.PutItemPanelColorsEnum.commonPanelBG];
            t.ItemIconBackground.color = Colors.PutItemPanelColors[Colors.PutItemPanelColorsEnum.commonIconBG];
        }

        base.ReturnObject(t);
    }
}
