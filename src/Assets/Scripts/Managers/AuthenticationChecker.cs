/*
 * Outside production builds, checks that the leaderboard's authentication flag changes only
 * together with its AuthenticationChanged event, throwing if not. A per-frame poll catches a
 * silent change, and the event handler catches an event that changes nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Leaderboards;

public class AuthenticationChecker
{
    private static AuthenticationChecker instance = null;

    private bool isAuthenticated;

    public static void Init()
    {
        // Only the first call does anything.
        if (instance != null || Game.IsProduction)
            return;

        instance = new AuthenticationChecker();
        // This snapshot is the value that both checks compare against.
        instance.isAuthenticated = LeaderboardService.Instance.IsAuthenticated;

        LeaderboardService.Instance.AuthenticationChanged += instance.OnAuthenticationChanged;
        Game.Instance.StartCoroutine(instance.CoCheck());
    }

    private IEnumerator CoCheck()
    {
        while (true)
        {
            var newValue = LeaderboardService.Instance.IsAuthenticated;
            // The poll never updates the snapshot, so only the event handler moves it.
            if (newValue != isAuthenticated)
            {
                Fail();
            }

            yield return null;
        }
    }

    private void OnAuthenticationChanged()
    {
        var newValue = LeaderboardService.Instance.IsAuthenticated;
        // The event was raised, but the value did not change.
        if (newValue == isAuthenticated)
            Fail();

        isAuthenticated = newValue;
    }

    private void Fail()
    {
        throw new Exception("AuthenticationChecker failed");
    }
}
