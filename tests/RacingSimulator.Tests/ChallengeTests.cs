using UnityEngine;
using Xunit;

public class ChallengeTests
{
    static GuiInGame Gui { get { return GuiInGame.Instance; } }

    [Fact]
    public void WinningRecordsTheProgressPaysTheFirstClearAndOffersTheNextChallenge()
    {
        Game.Start("--scene", "t1", "--mode", "challenge", "--challenge", "0");
        Assert.Equal("Win the race on Thrill Track in less than 1 minute 30 seconds!", Gui.challengeHUDLabel.text);
        Assert.Equal(new Vector3(2, 0, 10), FindCar("Rival(Clone)").transform.position);
        Assert.Equal(new Vector3(0, 0, 4), FindCar("Rival2(Clone)").transform.position);
        Assert.True(Game.RunUntil(() => GameManager.Instance.IsPlaying(), 4f));
        Game.Run(3.2f);
        Assert.True(Gui.challengeHUDLabel.gameObject.activeSelf);
        Game.Run(0.5f);
        Assert.False(Gui.challengeHUDLabel.gameObject.activeSelf);
        Assert.True(Gui.challengeRemainingTimeLabel.gameObject.activeInHierarchy);
        Assert.True(Game.RunUntil(Game.Ended, 20f));

        Assert.Equal("Challenge Passed", Gui.gameResultChallengeInfoLabel.text);
        Assert.Equal(Color.green, Gui.gameResultChallengeInfoLabel.color);
        Assert.Equal(0, Registry.GetCurrentChallenge());
        Assert.Equal(ChallengeManager.Instance.m_reward, Registry.Coin);

        Host.Press("gameResultNextChallengeSprite", true);
        Game.Run(0.1f);
        Assert.Equal("t1", Application.loadedLevelName);
        Assert.Equal(1, ChallengeManager.Instance.GetChallengeIndex());
        Assert.Equal("Beat both rivals on Thrill Track.", Gui.challengeHUDLabel.text);

        int coins = Registry.Coin;
        Game.Restart("--scene", "t1", "--mode", "challenge", "--challenge", "0");
        Game.RunUntil(() => GameManager.Instance.IsPlaying(), 4f);
        Assert.True(Game.RunUntil(Game.Ended, 20f));
        Assert.Equal(coins + 100, Registry.Coin);
    }

    static RoarCar FindCar(string name)
    {
        foreach (RoarCar car in Object.FindObjectsOfType<RoarCar>()) if (car.name == name) return car;
        return null;
    }

    [Fact]
    public void RunningOutOfTheTimeLimitFailsAndPays100()
    {
        Game.Start("--scene", "t2", "--mode", "challenge", "--challenge", "2");
        Input.SetKey(KeyCode.Space, true);
        Assert.True(Game.RunUntil(Game.Ended, 30f));
        Assert.InRange(GameManager.Instance.ElapsedTime, 20f, 20.1f);
        Assert.Equal("Challenge Failed!", Gui.gameResultChallengeInfoLabel.text);
        Assert.Equal(Color.red, Gui.gameResultChallengeInfoLabel.color);
        Assert.False(Gui.gameResultNextChallengeSprite.gameObject.activeSelf);
        Assert.Equal(-1, Registry.GetCurrentChallenge());
        Assert.Equal(100, Registry.Coin);
    }

    [Fact]
    public void MessagesFillInTheTrackAndTheTimeLimit()
    {
        Challenge c = new GameObject("challenge").AddComponent<Challenge>();
        c.Track = "s";
        c.Description = "$track: $duration ($seconds s)";
        string[] durations = { "45 seconds", "1 minute", "1 minute 15 seconds", "2 minutes", "2 minutes 30 seconds" };
        float[] limits = { 45, 60, 75, 120, 150 };
        for (int i = 0; i < limits.Length; i++)
        {
            c.TimeLimit = limits[i];
            Assert.Equal(durations[i], c.TimeLimitDescription);
        }
        Assert.Equal("Long Yard: 2 minutes 30 seconds (150 s)", c.Message);
    }
}
