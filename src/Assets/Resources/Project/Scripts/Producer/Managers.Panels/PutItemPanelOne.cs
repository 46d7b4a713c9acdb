/*
 * Shows an item panel for a collectable item and its count at a given position, fading it in over
 * fadeTime; hiding fades it out, then deactivates the object. The panel and canvas group are
 * fetched on the first show and reused.
 */
using UnityEngine;

using DG.Tweening;

public class PutItemPanelOne : MonoBehaviour
{
    #region inspector
    [SerializeField]
    private PrefabInstance panelInstance;

    [SerializeField]
    private float fadeTime;

    [SerializeField]
    private SpriteHolder holderItems;
    #endregion
    
    private PutItemPanel panel;
    private CanvasGroup fadeGroup;

    public void ShowPanel(CollectableItem item, int count, Vector3 position)
    {
        if (panel == null)
        {
            panel = panelInstance.GetInstance<PutItemPanel>();
        }
        if(fadeGroup == null)
        {
            fadeGroup = GetComponent<CanvasGroup>();
        }
        transform.position = position;
        var itemToShow = new PutItemPanel.CollectableItemsWrapper(item, count, holderItems);
        panel.Init(itemToShow, false, -1);
        // Killing running fades first keeps a pending hide from deactivating the object after this
        // show.
        fadeGroup.DOKill();
        fadeGroup.alpha = 0;
        fadeGroup.DOFade(1, fadeTime);
    }

    public void HidePanel()
    {
        fadeGroup.DOFade(0, fadeTime).OnComplete(() => { gameObject.SetActive(false); });
    }
}
