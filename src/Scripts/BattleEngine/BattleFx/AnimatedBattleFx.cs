/*
 * After base setup, polls each fixed step until the animation clip ends and then destroys itself;
 * Init swaps the animator controller and sprite offset.
 */
using System.Collections;
using UnityEngine;

public class AnimatedBattleFx : BaseBattleFx
{
  protected override void Start()
  {
    base.Start();

    StartCoroutine(Coroutine());    
  }

  IEnumerator Coroutine()
  {
    while (!IsClipEnded())
      yield return new WaitForFixedUpdate();
    Destroy(gameObject);
  }

  public void Init(RuntimeAnimatorController controller, Vector3 spriteOffset)
  {
    Animator.runtimeAnimatorController = controller;
    Sprite.transform.localPosition = spriteOffset;
  }
}
