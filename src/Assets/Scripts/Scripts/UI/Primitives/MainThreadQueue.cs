/*
 * Lets any thread hand work to Unity's main thread. Init creates one persistent object, whose
 * Awake records the main thread id. BeginInvokeOnMainThread runs an action at once when called on
 * that thread and otherwise queues it under a lock, and Update drains the queue each frame in
 * first-in, first-out order.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class MainThreadQueue : MonoBehaviour
{
    public static MainThreadQueue Instance { get; private set; }
    private int mainThreadId;
    private Queue<Action> mainThreadActions;

    public static void Init()
    {
        if (Instance == null)
        {
            GameObject go = new GameObject("MainThreadQueue");
            go.AddComponent<MainThreadQueue>();
            DontDestroyOnLoad(go);
        }
    }

    private void Awake()
    {
        if (Instance != null)
        {
            // A second instance, for example one added by hand after Init, fails here instead of
            // replacing the first.
            throw new InvalidOperationException();
        }
        Instance = this;
        mainThreadId = Thread.CurrentThread.ManagedThreadId;
        mainThreadActions = new Queue<Action>();
    }

    void Update()
    {
        if (mainThreadActions.Count > 0)
        {
            // Actions run while the lock is held, so any thread that tries to enqueue meanwhile
            // waits until the whole batch has finished.
            lock (mainThreadActions)
            {
                while (mainThreadActions.Count > 0)
                {
                    Action action = mainThreadActions.Dequeue();
                    action();
                }
            }
        }
    }

    public void BeginInvokeOnMainThread(Action action)
    {
        if (Thread.CurrentThread.ManagedThreadId == mainThreadId)
        {
            action();
        }
        else
        {
            lock (mainThreadActions)
            {
                mainThreadActions.Enqueue(action);
            }
        }
    }
}
