/*
 * Plays the animator's Green state when enabled and stops playback when disabled; the state hash
 * is computed once in Awake.
 */
using UnityEngine;

internal class LeaderBoardMenuWaitingIndicator : MonoBehaviour
{
    
    private void Awake()
    {
        this.animGreen = Animator.StringToHash("Green");
    }
    
    private void OnEnable()
    {
        this.animator.Play(this.animGreen);
    }
    
    private void OnDisable()
    {
        this.animator.StopPlayback();
    }
    
    [SerializeField]
    private Animator animator;
    private int animGreen;
}
