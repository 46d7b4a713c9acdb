using UnityEngine;

// Moves a battle effect, when it is enabled (once it has stopped: frozen blood, a fallen boomer part), under
// the battle's holder for its category, so that it stays behind as part of the scene. It waits disabled until
// then: one that starts enabled disables itself at its start.
public class ApplyParentByCategory : MonoBehaviour
{
    public enum Category
    {
        Decals,
        Blood,
        Effects,
    }

    [SerializeField]
    private Category category = Category.Decals;

    private bool isWaiting;

    private void Awake()
    {
        isWaiting = !enabled;
    }

    private void Start()
    {
        if (!isWaiting)
        {
            isWaiting = true;
            enabled = false;
        }
    }

    private void OnEnable()
    {
        if (!isWaiting || GameController.Instance == null)
        {
            return;
        }

        Transform parent = GetParent();
        if (parent != null)
        {
            transform.SetParent(parent, true);
        }
    }

    private Transform GetParent()
    {
        switch (category)
        {
            case Category.Blood:
                return GameController.Instance.BloodHolder;
            case Category.Effects:
                return GameController.Instance.EffectsParent;
            default:
                return GameController.Instance.DecalsRoot;
        }
    }
}
