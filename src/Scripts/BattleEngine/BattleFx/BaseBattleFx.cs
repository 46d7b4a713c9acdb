using UnityEngine;

/// <summary>
/// One-shot battle effect drawn by an animator on a sprite (dust, bullet hit, grenade, ...).
/// </summary>
public class BaseBattleFx : MonoBehaviour
{
  [SerializeField] private Animator animator;
  [SerializeField] private SpriteRenderer sprite;
  // state the effect plays from its start; empty - the animator's default state
  [SerializeField] private string stateName;

  protected Animator Animator
  {
    get { return animator; }
  }

  protected SpriteRenderer Sprite
  {
    get { return sprite; }
  }

  protected string StateName
  {
    get { return stateName; }
  }

  protected virtual void Awake()
  {
    if (animator == null)
      animator = GetComponentInChildren<Animator>();
    if (sprite == null)
      sprite = animator != null ? animator.GetComponent<SpriteRenderer>() : GetComponentInChildren<SpriteRenderer>();
  }

  protected virtual void Start()
  {
    if (!string.IsNullOrEmpty(stateName))
      animator.Play(stateName, 0, 0f);
  }

  protected bool IsClipEnded()
  {
    return animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f;
  }
}
