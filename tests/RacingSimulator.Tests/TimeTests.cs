/*
 * Covers time mode on road s: the countdown label and its red warning, and the distance-based coin
 * reward and leaderboard score when time runs out. It also covers time bonuses from road items,
 * scaled by each item's pass count, and saving the farthest run so the next run replays it as a
 * ghost.
 */
using System;
using System.Linq;
using GooglePlayGames;
using UnityEngine;
using Xunit;

public class TimeTests
{
    [Fact]
    public void TheRunEndsWhenTheTimeIsOutAndPaysByDistanceToTheRoadsLeaderboard()
    {
        RoarCar car = Game.Drive("s", "time");
        UILabel remaining = GuiInGame.Instance.challengeRemainingTimeLabel;
        Game.Run(0.1f);
        Assert.True(remaining.gameObject.activeInHierarchy);
        Assert.StartsWith("00:11", remaining.text);
        Assert.True(Game.RunUntil(() => GameManager.Instance.RemainingTime < 4.5f, 30f));
        Game.Run(0.1f);
        Assert.Equal(Color.red, remaining.color);
        Assert.True(Game.RunUntil(Game.Ended, 15f));

        RoadDefinition r = RoadDefinition.Instance;
        // The expected reward is linear from TimeMinReward at TimeMinDistance. For example, with
        // distances 100 to 500, rewards 100 to 400 and a run of 300: 200/400*300+100 = 250.
        float expected = (car.Distance - r.TimeMinDistance) / Math.Abs(r.TimeMinDistance - r.TimeMaxDistance) * Math.Abs(r.TimeMinReward - r.TimeMaxReward) + r.TimeMinReward;
        Assert.InRange(Registry.Coin, (int)expected - 1, (int)expected);
        // The score posted is the distance truncated to long, only to this road's leaderboard.
        Assert.Equal((long)car.Distance, PlayGamesPlatform.Instance.Scores["leaderboard_long_yard"]);
        Assert.False(PlayGamesPlatform.Instance.Scores.ContainsKey("leaderboard_thrill_track"));
    }

    [Fact]
    public void OnlyTheNextItemAddsItsScoreTimesTheRateOfItsPassCount()
    {
        RoarCar car = Game.Drive("s", "time");
        RoadDefinition r = RoadDefinition.Instance;
        // Pass counts of 1 and 7 are set on the next items. The expected limits show them adding
        // their 2 seconds at half and at a quarter rate, while the first item adds in full.
        r.STRAIGHTROAD_ITEM_LIST[1].PassCount = 1;
        r.STRAIGHTROAD_ITEM_LIST[2].PassCount = 7;
        Assert.True(Game.RunUntil(() => car.transform.position.z > 101f, 15f));
        Assert.Equal(12f + 2f, GameManager.Instance.TimeLimit);

        // Item 3 is not the next item, so passing it leaves the limit at 14.
        car.OnPassItemDelegate(car, 3);
        Assert.Equal(14f, GameManager.Instance.TimeLimit);
        Assert.True(Game.RunUntil(() => car.transform.position.z > 201f, 15f));
        Assert.Equal(14f + 2f * 0.5f, GameManager.Instance.TimeLimit);
        car.OnPassItemDelegate(car, 2);
        Assert.Equal(15f + 2f * 0.25f, GameManager.Instance.TimeLimit);
    }

    [Fact]
    public void AFurtherRunIsSavedAndTheNextRunShowsItsGhost()
    {
        RoarCar car = Game.Drive("s", "time");
        Assert.True(Game.RunUntil(Game.Ended, 40f));
        Game.Run(0.1f);
        // The saved record begins with the run's truncated distance, followed by a "|" separator.
        string saved = PlayerPrefs.GetString("bestcar_s");
        Assert.StartsWith(((int)car.Distance).ToString(), saved);

        Game.Restart("--scene", "s", "--mode", "time");
        RoarCar ghost = UnityEngine.Object.FindObjectsOfType<RoarCar>().Single(c => c.name == "Sedan (ghost)");
        Assert.True(Game.RunUntil(() => GameManager.Instance.IsPlaying(), 4f));
        Game.Run(4.5f);
        // After 4.5 seconds of play, the ghost must have moved to between 40 and 60 along z, so it
        // is replaying the earlier run.
        Assert.InRange(ghost.transform.position.z, 40f, 60f);

        // A stored record of 9999 is farther than this run, so the run must not replace it.
        PlayerPrefs.SetString("bestcar_s", "9999|Sedan|0,0,0,0,0;");
        Assert.True(Game.RunUntil(Game.Ended, 40f));
        Game.Run(0.1f);
        Assert.StartsWith("9999|", PlayerPrefs.GetString("bestcar_s"));
    }
}
