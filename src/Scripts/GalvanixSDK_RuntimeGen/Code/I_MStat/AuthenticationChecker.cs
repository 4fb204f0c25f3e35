/*
 * Runs a non-production consistency check that the leaderboard service's authentication state
 * changes only together with its AuthenticationChanged event, throwing whenever the two disagree.
 */
using System;
using System.Collections;
using Leaderboards;

public class AuthenticationChecker
{
	public AuthenticationChecker()
	{
	}

	public static void Init()
    {
        if (instance != null || Game.IsProduction)
        {
            return;
        }

        instance = new AuthenticationChecker();
        instance.isAuthenticated = LeaderboardService.Instance.IsAuthenticated;
        LeaderboardService.Instance.AuthenticationChanged += instance.OnAuthenticationChanged;

        Game.Instance.StartCoroutine(instance.CoCheck());
    }

    /// <summary>
    /// Polls every frame; a value that differs from the recorded one means the state changed
    /// without the event being raised.
    /// </summary>
    IEnumerator CoCheck()
    {
        while (true)
        {
            var newValue = LeaderboardService.Instance.IsAuthenticated;
            if (newValue != isAuthenticated)
            {
                Fail();
            }

            yield return null;
        }
    }

    /// <summary>
    /// An event that reports no change also fails; otherwise the new value becomes the baseline for
    /// polling.
    /// </summary>
    void OnAuthenticationChanged()
    {
        var newValue = LeaderboardService.Instance.IsAuthenticated;
        if (newValue == isAuthenticated)
        {
            Fail();
        }

        isAuthenticated = newValue;
    }

    private void Fail()
    {
        throw new Exception("AuthenticationChecker failed");
    }

    static AuthenticationChecker instance;

    bool isAuthenticated;
}
