/*
 * Loading screen contract: show or hide it, set progress, texts, button and slow-loading
 * indicator, and check whether it is destroyed.
 */
using UnityEngine;

public interface ILoadScreen
{
    bool IsDestroyed { get; }
    MonoBehaviour MonoBehaviour { get; }

    void Show(bool withProgressBar);
    void Hide();

    void SetProgress(float progress);
    void SetText(string text);
    void SetDebugText(string text);
    void SetButtonEnabled(bool enabled);
    void SetButtonText(string text);
    void SetSlowLoadingIndicatorVisible(bool visible);
}
