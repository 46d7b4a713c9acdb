using UnityEngine;

/// <summary>
/// World-space UI of the battle that belongs to a unit (health bar, balloon, damage text):
/// hidden once its owner is gone, and then either kept inactive or destroyed.
/// </summary>
public class BaseBattleUI : MonoBehaviour
{
    protected bool DestroyOnHide { get; set; }

    protected bool IsHiding { get; private set; }

    protected virtual void Awake()
    {
    }

    public void Hide()
    {
        if (IsHiding)
            return;

        IsHiding = true;
        OnHiding();

        if (DestroyOnHide)
            Destroy(gameObject);
        else
            gameObject.SetActive(false);
    }

    protected virtual void OnHiding()
    {
    }
}
