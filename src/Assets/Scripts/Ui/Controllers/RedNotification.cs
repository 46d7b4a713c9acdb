/*
 * Small notification badge: Text forwards to the label, and Attach moves the badge under another
 * object at a given anchored position.
 */
using UnityEngine;

public class RedNotification : MonoBehaviour
{
    [SerializeField]
    private TextV2 label;
    
    [SerializeField]
    private RectTransform rect;

    public string Text
    {
        get
        {
            return this.label.text;
        }
        set
        {
            this.label.text = value;
        }
    }

    public void Attach(GameObject parent, float x, float y)
    {
        // With false, the badge keeps its local layout instead of its world position, and
        // anchoredPosition is then set relative to the new parent's anchors.
        this.rect.SetParent(parent.transform, false);
        this.rect.anchoredPosition = new Vector2(x, y);
    }
}
