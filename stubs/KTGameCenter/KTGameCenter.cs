// Stand-in for KTGameCenter (Game Center plugin for iOS sign-in, leaderboards and achievements; not rebuilt): every
// call is recorded in Calls, nothing is sent.
using System.Collections.Generic;

public class KTGameCenter
{
    static readonly KTGameCenter shared = new KTGameCenter();

    public readonly List<string> Calls = new List<string>();

    public static KTGameCenter SharedCenter()
    {
        return shared;
    }

    public void Authenticate()
    {
        Calls.Add("Authenticate");
    }

    public void ShowLeaderboard()
    {
        Calls.Add("ShowLeaderboard");
    }

    public void SubmitScore(long score, string leaderboardId)
    {
        Calls.Add("SubmitScore " + leaderboardId + " " + score);
    }

    public void SubmitAchievement(float percent, string achievementId, bool showBanner = true)
    {
        Calls.Add("SubmitAchievement " + achievementId + " " + percent);
    }
}
