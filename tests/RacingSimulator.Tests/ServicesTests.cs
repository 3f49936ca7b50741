/*
 * Checks the platform services through the game's printed log and files. It covers the leaderboard
 * and achievement screens and the distance and win achievements after a single-player race and a
 * two-player game with a Peer. It also checks that cloud save and load follow sign-in, and that
 * sharing writes a screenshot and fires an Android send intent.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class ServicesTests
{
    [Fact]
    public void DistanceAndWinsUnlockTheirAchievementsAndTheButtonsShowTheScreens()
    {
        Game.Start("--scene", "menu");
        Host.Press("leaderboardButtonSprite", true);
        Host.Press("achievementsButtonSprite", true);
        Assert.True(Game.Printed("leaderboard screen shown") && Game.Printed("achievements screen shown"));
        // Starting 50 short of 10000 means one finished race unlocks the 10000 distance
        // achievement but not the 50000 one.
        Registry.TotalDistance = 9950;
        Game.Restart("--scene", "t1", "--mode", "race");
        Game.RunUntil(() => GameManager.Instance.IsPlaying(), 4f);
        Assert.True(Game.RunUntil(Game.Ended, 20f));
        Assert.True(Game.Printed("achievement achievement_distance_10000 at 100%"));
        Assert.False(Game.Printed("achievement_distance_50000"));

        using (Peer peer = new Peer("a0"))
        {
            peer.JoinQuickGame();
            // A win count of 4 and a distance 10 short of 50000 let this one multiplayer game
            // reach both the five-win and the 50000 thresholds.
            Registry.WinCount = 4;
            Registry.TotalDistance = 49990;
            peer.Send(new Network.PlayerInfoMessage { PlayerName = "Tester" }, 0xFF);
            Game.RunUntil(() => GameManager.Instance.IsPlaying(), 5f);
            Game.Run(3f);
            // The peer leaves mid-race, and the achievements are then expected to be reported
            // within 1.5 seconds.
            peer.Send("LEAVE", peer.Id);
            Game.Run(1.5f);
            Assert.True(Game.Printed("achievement achievement_distance_50000 at 100%"));
            Assert.True(Game.Printed("achievement achievement_wins_5 at 100%"));
            // The trailing space limits the match to the wins_1 id itself, not longer ids that
            // begin with it.
            Assert.False(Game.Printed("achievement_wins_1 ") || Game.Printed("achievement_distance_10000"));
        }
    }

    [Fact]
    public void TheCloudSaveKeepsTheRegistryAndLoadsItBackForTheSignedInPlayer()
    {
        Game.Start("--scene", "garage", "--player", "Ann");
        Assert.True(NetworkUtils.Instance.IsAuthenticated());
        Assert.Equal("Ann", NetworkUtils.Instance.GetUserName());
        Registry.Coin = 500;
        Registry.GetPurchasedUpgrades().Add("Sedan_Speed_1");
        Host.Do("cloudsave");
        // The save lands as racingsimsaved1.sav under the saves folder of the game's data path.
        Assert.True(File.Exists(Path.Combine(Game.Data, "saves", "racingsimsaved1.sav")));

        // The local values are overwritten and saved, so a later load can be seen to bring back
        // 500 coins and the upgrade.
        Registry.Coin = 1;
        Registry.GetPurchasedUpgrades().Clear();
        Registry.Save();
        bool loaded = false;
        NetworkUtils.Instance.GameLoaded += () => loaded = true;
        Host.Do("signout");
        Assert.False(NetworkUtils.Instance.IsAuthenticated());
        Assert.Equal(string.Empty, NetworkUtils.Instance.GetUserName());
        Host.Do("cloudload");
        // Loading while signed out must not raise GameLoaded. Only after signing in does the load
        // fire it and restore the saved registry.
        Assert.False(loaded);
        Host.Do("signin");
        Host.Do("cloudload");
        Assert.True(loaded);
        Assert.Equal(500, Registry.Coin);
        Assert.Equal(new[] { "Sedan_Speed_1" }, Registry.GetPurchasedUpgrades());
    }

    [Fact]
    public void ShareWritesTheScreenshotAndSendsItInAnIntent()
    {
        Game.Drive("t1", "race");
        Assert.True(Game.RunUntil(Game.Ended, 20f));
        Host.Press("gameResultShareButtonSprite", true);
        Game.Run(0.1f);
        string path = Path.Combine(Game.Data, "racing-screenshot.png");
        Assert.True(File.Exists(path));
        Assert.True(Game.Printed("android: android.content.Intent.putExtra(android.content.Intent.EXTRA_STREAM, android.net.Uri.parse(file://" + path + "))"));
        Assert.True(Game.Printed("android: android.content.Intent.putExtra(android.content.Intent.EXTRA_SUBJECT, Racing Simulator)"));
        Assert.True(Game.Printed("EXTRA_TEXT, https://play.google.com/store/apps/details?id=com.calralio.racingsimulator)"));
        Assert.True(Game.Printed("currentActivity.startActivity(android.content.Intent)"));
    }
}
