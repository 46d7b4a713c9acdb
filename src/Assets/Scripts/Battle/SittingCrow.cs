/*
 * A clickable crow. It idles until its place tells it to fly, then takes off along x in the
 * direction given by sign. Takeoff waits for an animation event; after that, FixedUpdate
 * accelerates it each step until it is 2000 units from x = 0 and destroys itself. A click goes up
 * to the owning SittingCrowsPlace, which launches every crow.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class SittingCrow : MonoBehaviour {
    [SerializeField]
    private Animator animator;

    [SerializeField]
    private Button button;

    [SerializeField]
    private Transform spriteTransform;

    [SerializeField]
    private AnimationEventHandler animationEventHandler;

    private SittingCrowsPlace place;

    private Vector3 velocity;

    private Vector3 accel;

    private int sign;

    private bool startedFly;

    private bool startMoveAnimationEvent;

    private float animationFlyFps;

    private const float MinVelocity = 140f;

    private const float MaxVelocity = 150f;

    private void Awake() {
        this.button.onClick.AddListener(this.OnStartFly);
        // The random speed and start phase keep crows from playing their idle loops in step.
        this.animator.speed = Random.Range(0.9f, 1f);
        this.animator.Play("Crow_idle", 0, Random.Range(0.0f, 1.0f));

        float velocityX = Random.Range(MaxVelocity, MinVelocity);
        float velocityZ = Random.Range(2f, 10f);
        // The "velocityZ" value goes into y, so the rise is applied to world y in FixedUpdate.
        this.velocity = new Vector3(velocityX, velocityZ, 0);

        this.accel = new Vector3(Random.Range(40f, 80f), Random.Range(80f, 130f), 0);

        this.animationEventHandler.AnimationEvent += this.OnAnimationEvent_startMove;
    }

    public void Init(SittingCrowsPlace place) {
        this.place = place;
    }

    private void OnStartFly() {
        if (TutorialManager.IsStripesAreShown) {
            return;
        }

        // The place decides the direction of every crow, this one included. The button is disabled
        // so the crow can't be clicked twice.
        this.place.StartCrownsFly();
        this.button.interactable = false;
    }

    public void StartFly(int sign) {
        // Ignores repeated calls, so one crow can't restart its takeoff.
        if (this.startedFly) {
            return;
        }

        this.animator.SetTrigger("GoToStart");
        this.animator.speed = 1;
        this.startedFly = true;
        this.sign = sign;
        // Mirrors the sprite to face the flight direction: sign 1 gives x scale -1.
        this.spriteTransform.localScale = new Vector3(-sign, 1, 1);

        const float MinAnimationFps = 1f;
        const float MaxAnimationFps = 4f;
        // Maps horizontal speed 140..150 to wing-beat speed 1..4. Speed 145 gives t = 0.5 and an
        // animator speed of 2.5.
        float t = (Mathf.Abs(this.velocity.x) - MinVelocity) / 10f;
        float animFps = Mathf.Lerp(MinAnimationFps, MaxAnimationFps, t);
        this.animationFlyFps = animFps;
    }

    private void OnAnimationEvent_startMove() {
        this.startMoveAnimationEvent = true;
        this.animator.speed = this.animationFlyFps;
    }

    private void FixedUpdate() {
        // No movement happens until the takeoff animation raises its start-move event.
        if (!this.startMoveAnimationEvent) {
            return;
        }

        float dt = Time.fixedDeltaTime;
        // Velocity grows by accel every fixed step, so the flight curves upward and speeds up.
        this.velocity += this.accel * dt;
        float x = this.transform.position.x + this.sign * this.velocity.x * dt;
        float y = this.transform.position.y + this.velocity.y * dt;
        this.transform.position = new Vector3(x, y, this.transform.position.z);

        bool isTooFar = Mathf.Abs(this.transform.position.x) > 2000;
        if (isTooFar) {
            Destroy(this.gameObject);
        }
    }

    private void OnCompleteFly() {
        Destroy(this.gameObject);
    }

    private void OnDestroy() {
        // Unsubscribes from the handler so it no longer holds a reference to this destroyed crow.
        this.animationEventHandler.AnimationEvent -= this.OnAnimationEvent_startMove;
    }
}
