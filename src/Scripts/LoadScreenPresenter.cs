/*
 * Drives a load screen through loading config and network time, then switching to the active set.
 * BeginLoading shows the view and runs CoLoadingLoop on the view's MonoBehaviour, repeating
 * CoLoadingAttempt while an attempt asks for a retry. An attempt starts ConfigAndDateLoader unless
 * it is already running, mirrors its progress and shows a slow-loading indicator after one second.
 * A pause during an attempt makes it wait for resume and retry with the progress bar. Success
 * hides the view and raises Finished; failure shows an error with a retry button.
 */
using System;
using System.Collections;
using UnityEngine;

public interface ILoadScreenPresenter
{
    event Action Finished;

    ILoadScreen View { get; }

    void BeginLoading(bool withProgressBar);

    void OnButtonClicked();

    void OnApplicationPaused();
}

public class LoadScreenPresenter : ILoadScreenPresenter
{
    /// <summary>
    /// Blocks a second BeginLoading; it is cleared only after Finish runs.
    /// </summary>
    bool isLoadingLoopActive;
    bool isLoadingAttemptActive;
    bool didLoadOnce;
    /// <summary>
    /// Set by OnApplicationPaused during an attempt; the attempt then waits for resume and asks the
    /// loop to retry.
    /// </summary>
    bool ntpDateBecameStale;
    bool withProgressBar;
    bool needRetryLoadingAttempt;

    /// <summary>
    /// Nulled when the coroutine completes or is stopped, so it is stopped at most once.
    /// </summary>
    Coroutine coShowNTPSlowLoadingIndicatorAfterDelay;

    /// <summary>
    /// The empty delegate lets Finished() be invoked without a null check.
    /// </summary>
    public event Action Finished = () => { };

    public LoadScreenPresenter(ILoadScreen view)
    {
        View = view;
    }

    public ILoadScreen View { get; private set; }

    public void BeginLoading(bool withProgressBar)
    {
        if (isLoadingLoopActive)
        {
            Debug.LogWarning("LoadScreenPresenter.BeginLoading, already loading");
            return;
        }

        this.withProgressBar = withProgressBar;
        View.Show(withProgressBar);
        View.MonoBehaviour.StartCoroutine(CoLoadingLoop());
    }

    IEnumerator CoLoadingLoop()
    {
        isLoadingLoopActive = true;

        do
        {
            needRetryLoadingAttempt = false;

            // The attempt is stepped by hand so its yields pass through, and the retry flag is
            // read only after it fully ends.
            var e = CoLoadingAttempt();
            while (e.MoveNext())
            {
                yield return e.Current;
            }

            if (needRetryLoadingAttempt)
            {
                // Retries always show the bar; a first load started without one that gets paused
                // comes back with a visible bar.
                withProgressBar = true;
            }
        }
        while (needRetryLoadingAttempt);

        Finish(ConfigAndDateLoader.Instance.AllLoadStatus == ConfigAndDateLoader.LoadOperation.Success);
        isLoadingLoopActive = false;
    }

    IEnumerator CoLoadingAttempt()
    {
        isLoadingAttemptActive = true;
        ntpDateBecameStale = false;

        View.SetButtonEnabled(false);
        View.SetText(LocalizationManager.Instance.Get("gui.loadingBarText"));
        View.Show(withProgressBar);
        View.SetSlowLoadingIndicatorVisible(false);

        // If a load is already running, the attempt only watches it and starts no slow-loading
        // coroutine.
        if (ConfigAndDateLoader.Instance.AllLoadStatus != ConfigAndDateLoader.LoadOperation.InProgress)
        {
            coShowNTPSlowLoadingIndicatorAfterDelay = View.MonoBehaviour.StartCoroutine(CoShowNTPSlowLoadingIndicatorAfterDelay());
            ConfigAndDateLoader.Instance.BeginLoading(StopNTPSlowLoadingCoroutine, OnNTPRetry);
        }

        View.SetDebugText(ConfigAndDateLoader.Instance.IsConfigLoaded ? "Loading NTP time" : "Loading config and NTP time");
        while (ConfigAndDateLoader.Instance.AllLoadStatus == ConfigAndDateLoader.LoadOperation.InProgress)
        {
            View.SetProgress(ConfigAndDateLoader.Instance.GetProgress());
            yield return null;
        }

        // Stopped again here in case the load ended before the one-second delay.
        StopNTPSlowLoadingCoroutine();

        if (ConfigAndDateLoader.Instance.AllLoadStatus == ConfigAndDateLoader.LoadOperation.Success)
        {
            View.SetProgress(1f);
            View.SetDebugText("Loaded");
            yield return null;

            // force is true only until the first success, so later attempts don't force the set
            // change.
            var e = SetManager.Instance.CoChangeSet(SetManager.Instance.ActiveSet, null, force: !didLoadOnce);
            while (e.MoveNext())
            {
                var progress = e.Current;
                if (progress != null)
                {
                    View.SetDebugText(progress.Message);
                }

                yield return null;
            }

            didLoadOnce = true;
        }

        isLoadingAttemptActive = false;

        if (ntpDateBecameStale)
        {
            View.SetDebugText("Activate game to request NTP date!");
            // The retry waits until the game is no longer paused.
            while (Game.Instance.IsPaused)
            {
                yield return null;
            }

            Debug.Log("LoadScreenPresenter, retrying after game had been paused");
            needRetryLoadingAttempt = true;
        }
    }

    void StopNTPSlowLoadingCoroutine()
    {
        // The MonoBehaviour check avoids stopping a coroutine on a destroyed view.
        if (coShowNTPSlowLoadingIndicatorAfterDelay != null && View.MonoBehaviour != null)
        {
            View.MonoBehaviour.StopCoroutine(coShowNTPSlowLoadingIndicatorAfterDelay);
            coShowNTPSlowLoadingIndicatorAfterDelay = null;
        }
    }

    IEnumerator CoShowNTPSlowLoadingIndicatorAfterDelay()
    {
        yield return new WaitForSeconds(1f);

        if (!View.IsDestroyed)
        {
            View.SetSlowLoadingIndicatorVisible(true);
        }

        coShowNTPSlowLoadingIndicatorAfterDelay = null;
    }

    void OnNTPRetry()
    {
        // Upgrades at most once, from no bar to a bar, and never touches a destroyed view.
        if (View.IsDestroyed || withProgressBar)
            return;

        withProgressBar = true;
        View.Show(withProgressBar: true);
    }

    void Finish(bool isSuccess)
    {
        if (isSuccess)
        {
            View.Hide();
            Finished();
        }
        else
        {
            View.Show(true);
            View.SetText(LocalizationManager.Instance.Get("network.conn_error"));
            View.SetButtonEnabled(true);
            View.SetButtonText(LocalizationManager.Instance.Get("network.retry"));
        }
    }

    public void OnButtonClicked()
    {
        // Only a failed load restarts; by then the loop has ended, so BeginLoading's guard lets it
        // through.
        if (ConfigAndDateLoader.Instance.AllLoadStatus == ConfigAndDateLoader.LoadOperation.Failed)
        {
            BeginLoading(withProgressBar: true);
        }
    }

    public void OnApplicationPaused()
    {
        if (isLoadingAttemptActive)
        {
            ntpDateBecameStale = true;
        }
    }
}
