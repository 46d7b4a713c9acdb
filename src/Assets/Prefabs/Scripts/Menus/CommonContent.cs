/*
 * Content component with an activate/deactivate pair that ignores repeated calls, and a close
 * event that derived classes raise through OnClosePressed.
 */
using System;
using UnityEngine;

public class CommonContent: MonoBehaviour {
    /// <summary>
    /// Initialized with an empty handler, so raising it needs no null check.
    /// </summary>
    public event Action OnContentClosed = () => {};

    private bool isActive;
    
    public ISwipeHandler SwipeHandler { get; set; }

    protected void OnClosePressed() {
        OnContentClosed();
    }

    public void Activate() {
        if (isActive) {
            return;
        }
        isActive = true;
        OnActivated();
    }

    public void Deactivate() {
        if (!isActive) {
            return;
        }
        isActive = false;
        OnDeactivated();
    }

    protected virtual void OnActivated() {
    }

    protected virtual void OnDeactivated() {
    }
}
