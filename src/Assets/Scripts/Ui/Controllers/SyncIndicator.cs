/*
 * Drives an Animator to mirror SyncManager's sync state. Awake hashes the five state names once.
 * OnEnable subscribes to state changes and plays the current state right away, and OnDisable
 * unsubscribes. Each state maps to one animation, and Stage1 and Stage2 share the White animation
 * at different speeds.
 */
using UnityEngine;

public class SyncIndicator : MonoBehaviour
{
    private Animator animator;

    private int animIdle;
    private int animWhite;
    private int animGreen;
    private int animOk;
    private int animFailed;

    private void Awake()
    {
        this.animator = GetComponent<Animator>();
        this.animIdle = Animator.StringToHash("Idle");
        this.animWhite = Animator.StringToHash("White");
        this.animGreen = Animator.StringToHash("Green");
        this.animOk = Animator.StringToHash("Ok");
        this.animFailed = Animator.StringToHash("Failed");
    }

    private void OnEnable()
    {
        SyncManager.Instance.SyncStateChanged += this.OnSyncStateChanged;

        //Sync State to idle-only for minor states (OK and Failed)
        var state = SyncManager.Instance.State;
        // This way, re-enabling the indicator does not replay a finished Ok or Failed result.
        if (state == SyncManager.SyncState.Failed || state == SyncManager.SyncState.Ok)
        {
            state = SyncManager.SyncState.Idle;
        }

        OnSyncStateChanged(state);
    }

    private void OnDisable()
    {
        SyncManager.Instance.SyncStateChanged -= this.OnSyncStateChanged;
    }

    private void OnSyncStateChanged(SyncManager.SyncState state)
    {
        this.PlayAnimation(state);
    }

    private void PlayAnimation(SyncManager.SyncState state)
    {
        switch (state)
        {
            case SyncManager.SyncState.Idle:
                this.animator.Play(this.animIdle);
                break;
            case SyncManager.SyncState.Stage1:
                // Stage1 and Stage2 differ only in the "speed" parameter, 1 and 2; Stage3, Ok and
                // Failed leave it at its last value.
                this.animator.SetFloat("speed", 1.0f);
                this.animator.Play(this.animWhite);
                break;
            case SyncManager.SyncState.Stage2:
                this.animator.SetFloat("speed", 2.0f);
                this.animator.Play(this.animWhite);
                break;
            case SyncManager.SyncState.Stage3:
                this.animator.Play(this.animGreen);
                break;
            case SyncManager.SyncState.Ok:
                this.animator.Play(this.animOk);
                break;
            // States not listed here leave the animator playing what it was.
            case SyncManager.SyncState.Failed:
                this.animator.Play(this.animFailed);
                break;
        }
    }
}
