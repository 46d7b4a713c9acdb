/*
 * Shows a frame-rate readout and the worst recent frame time, in development builds only. Each
 * frame's unscaled delta goes into a rolling window of SampleCount samples. Both numbers come from
 * that window, and each text is rewritten only when its integer value changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FPS : MonoBehaviour
{
    private const int SampleCount = 10;

    [SerializeField]
    private TextV2 textFps;

    [SerializeField]
    private TextV2 textFrameTime;

    private Queue<float> samples = new Queue<float>();

    private int lastFps;
    private int lastMaxFrameTime;

    private void Awake()
    {
        // In production builds the whole object is removed, so Update never runs there.
        if (Game.IsProduction)
        {
            Destroy(gameObject);
            return;
        }

        textFps.text = string.Empty;
        textFrameTime.text = string.Empty;
    }

    private void Update()
    {
        var sample = Time.unscaledDeltaTime;

        // The first SampleCount frames only fill the window and display nothing.
        if (samples.Count < SampleCount)
        {
            samples.Enqueue(sample);
            return;
        }

        samples.Dequeue();
        samples.Enqueue(sample);

        // Average fps is the sample count over the summed seconds: ten frames totalling 0.2 s give
        // 50.
        int fps = (int)(SampleCount / samples.Sum());
        if (lastFps != fps)
        {
            lastFps = fps;
            textFps.text = fps.ToString();
        }

        // The slowest frame in the window, in whole milliseconds: 0.0345 s becomes 34.
        int maxFrameTime = (int)(samples.Max() * 1000);
        if (lastMaxFrameTime != maxFrameTime)
        {
            lastMaxFrameTime = maxFrameTime;
            textFrameTime.text = maxFrameTime.ToString();
        }
    }
}
