/*
 * Plays the saw sound through an AudioSource it adds to the unit's game object, moving through
 * Start, Loop and Release states. Starting plays the start sound and, once the source stops,
 * switches to the looping sound. Releasing plays the release sound. Pending transitions run as
 * coroutines on the SawBehaviour. Each new start or release cancels the pending one, so at most
 * one is queued.
 */
using System;
using System.Collections;
using UnityEngine;

public class SawSoundController
{
    public enum State
    {
        None,
        Start,
        Loop,
        Release
    }

    private SawBehaviour behaviour;
    /// <summary>
    /// None only before the first start. After that Release is the resting state, since nothing
    /// changes back to None.
    /// </summary>
    private State currentState;
    private AudioSource source;
    private Coroutine wait;

    public void Init(SawBehaviour behaviour)
    {
        this.behaviour = behaviour;
        currentState = State.None;
        source = behaviour.BattleUnit.gameObject.AddComponent<AudioSource>();
        SoundManager.Instance.SetBattleMixerGroupToSource(source);
    }

    private void ChangeState(State state)
    {
        // While audio is still playing, PlaySaw is given None before the new state. Looping is
        // enabled only for Loop.
        if (state != State.None && source.isPlaying)
        {
            SoundManager.Instance.PlaySaw(State.None, source);
        }

        source.loop = (state == State.Loop);
        currentState = state;
        SoundManager.Instance.PlaySaw(currentState, source);
    }

    public void SawStart()
    {
        ClearWait();
        switch (currentState)
        {
            case State.None:
                ChangeState(State.Start);
                wait = behaviour.StartCoroutine(CoWait(() => ChangeState(State.Loop)));
                break;
            case State.Start:
                break;
            // If the release sound is still playing, SawStart is retried once it ends rather than
            // cutting it off.
            case State.Release:
                if (!source.isPlaying)
                {
                    ChangeState(State.Start);
                    wait = behaviour.StartCoroutine(CoWait(() => ChangeState(State.Loop)));
                }
                else
                {
                    wait = behaviour.StartCoroutine(CoWait(() => SawStart()));
                }

                break;
            case State.Loop:
                break;
            default:
                throw new Exception("Unexpected SawSoundController.currentState: " + currentState);
        }
    }

    public void SawRelease()
    {
        ClearWait();

        if (currentState == State.None || currentState == State.Release)
        {
            return;
        }

        ChangeState(State.Release);
    }

    private IEnumerator CoWait(Action action)
    {
        // Polled each fixed step. The action runs as soon as the source stops, within the first
        // step if nothing is playing.
        while (source.isPlaying)
        {
            yield return new WaitForFixedUpdate();
        }

        action();
    }

    private void ClearWait()
    {
        if (wait != null)
        {
            behaviour.StopCoroutine(wait);
            wait = null;
        }
    }
}
