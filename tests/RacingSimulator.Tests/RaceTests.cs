/*
 * Runs races on t1 and checks how they end: the coin reward from finish time and rank, the added
 * distance, the interstitial ad, and the retry and garage buttons. It also checks pausing by
 * Escape or by an app pause, whose restart and quit buttons ask for confirmation. RaceReward
 * recomputes the expected reward from the scene's RoadDefinition figures, so the tests can compare
 * it with what the game paid.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class RaceTests
{
    static GuiInGame Gui { get { return GuiInGame.Instance; } }

    // CalculateRaceReward's figures, from the road of the scene
    static float RaceReward(float time)
    {
        RoadDefinition r = RoadDefinition.Instance;
        // At or under the good time, the reward runs linearly from RACE_REWARD at the good time
        // toward RaceMaxReward at the best time. For example, with good 60, best 50, reward 300
        // and max 600, a time of 55 gives 5/10*300+300 = 450.
        if (time <= r.RaceGoodTime) return (r.RaceGoodTime - time) / Math.Abs(r.RaceGoodTime - r.RaceBestTime) * Math.Abs(r.RACE_REWARD - r.RaceMaxReward) + r.RACE_REWARD;
        // Slower than the good time, the reward falls from RACE_REWARD to 0 at the limit time, and
        // Math.Max keeps it at 0 past the limit. For example, with good 60, limit 90, reward 300
        // and time 75: 15/30*300 = 150.
        return Math.Max(0f, r.RaceLimitTime - time) / Math.Abs(r.RaceGoodTime - r.RaceLimitTime) * r.RACE_REWARD;
    }

    [Fact]
    public void WinningPaysTheRewardOfTheFinishTimeKeptForTheNextStartAndRetryRaces()
    {
        RoarCar car = Game.Drive("t1", "race");
        Assert.True(Game.RunUntil(Game.Ended, 20f));
        Assert.Equal("1st Place", Gui.gameResultChallengeInfoLabel.text);
        // Truncated to int before it is compared with the coin balance, which must equal this one
        // reward, so the test needs a start with no coins.
        int reward = (int)RaceReward(car.FinishTime);
        Assert.InRange(reward, 301, 600);
        Assert.Equal(reward, Registry.Coin);
        // The distance total is an int, so it may sit up to one below the car's truncated
        // distance.
        Assert.InRange(Registry.TotalDistance, (int)car.Distance - 1, (int)car.Distance);
        Assert.True(Game.RunUntil(() => Game.Printed("ad: interstitial shown"), 1.5f));

        // Retry must put the same race back into its Start state, not load another scene.
        Host.Press("gameResultRetryButtonSprite", true);
        Game.Run(0.1f);
        Assert.Equal(GameManager.GameState.Start, GameManager.Instance.State);

        Game.Restart("--scene", "garage");
        Assert.Equal(reward, Registry.Coin);
    }

    [Fact]
    public void AnAIFinishingFirstLeavesThePlayerSecondWithTheRewardHalved()
    {
        Game.Start("--scene", "t1", "--mode", "race");
        RoarCar rival = UnityEngine.Object.FindObjectsOfType<RoarCar>().First(c => c != GameManager.Instance.m_playerCar);
        // Space is held until the rival has a finish time, so the rival crosses first. It is then
        // released so the player can still finish.
        Input.SetKey(KeyCode.Space, true);
        Assert.True(Game.RunUntil(() => rival.FinishTime > 0f, 20f));
        Input.SetKey(KeyCode.Space, false);
        Assert.True(Game.RunUntil(Game.Ended, 20f));
        Assert.Equal(2, GameManager.Instance.GetRank());
        Assert.Equal("2nd Place", Gui.gameResultChallengeInfoLabel.text);
        // Second place halves the reward before truncation: a reward of 451 pays (int)225.5 = 225.
        Assert.Equal((int)(RaceReward(GameManager.Instance.m_playerCar.FinishTime) / 2), Registry.Coin);

        Host.Press("gameResultGarageButtonSprite", true);
        Game.Run(0.1f);
        Assert.Equal("garage", Application.loadedLevelName);
    }

    [Fact]
    public void EscapeAndTheSystemPauseTheRaceAndTheMenuAsksBeforeRestartOrQuit()
    {
        Game.Drive("t1", "race");
        Game.Run(1f);
        Assert.False(AdmobHandler.BannerShown);
        Host.Do("key:Escape");
        Game.Run(0.1f);
        Assert.Equal(GameManager.GameState.Pause, GameManager.Instance.State);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("GAME PAUSED", Gui.gamePausedHeaderLabel.text);
        Assert.Equal("RESUME", Gui.gamePausedContinueLabel.text);
        Assert.True(AdmobHandler.BannerShown);
        // Elapsed time must not move during a paused second, since timeScale is 0.
        float elapsed = GameManager.Instance.ElapsedTime;
        Game.Run(1f);
        Assert.Equal(elapsed, GameManager.Instance.ElapsedTime);

        Host.Do("key:Escape");
        Game.Run(0.1f);
        Assert.True(GameManager.Instance.IsPlaying());
        Assert.Equal(1f, Time.timeScale);
        Assert.False(AdmobHandler.BannerShown || Gui.gamePausedHeaderLabel.gameObject.activeSelf);

        // The system pause takes effect at once, with no frames run before the state is checked.
        Host.Do("pause-app");
        Assert.Equal(GameManager.GameState.Pause, GameManager.Instance.State);
        Host.Press("gamePausedRestartButtonTouch", true);
        Assert.Equal("Are you sure you want to restart the race?", Gui.confirmQuitTextLabel.text);
        // Cancel only closes the dialog, so the restart is asked again and then confirmed.
        Host.Press("confirmQuitCancelButton", true);
        Assert.False(Gui.confirmQuitMenu.activeSelf);
        Host.Press("gamePausedRestartButtonTouch", true);
        Host.Press("confirmQuitOkButton", true);
        Game.Run(0.1f);
        Assert.Equal(GameManager.GameState.Start, GameManager.Instance.State);

        // The race is waited back into play after the restart, so Escape can pause it again before
        // quitting.
        Assert.True(Game.RunUntil(() => GameManager.Instance.IsPlaying(), 4f));
        Host.Do("key:Escape");
        Game.Run(0.1f);
        Host.Press("gamePausedQuitButtonTouch", true);
        Assert.Equal("Are you sure you want to quit to the garage?", Gui.confirmQuitTextLabel.text);
        Host.Press("confirmQuitOkButton", true);
        Game.Run(0.1f);
        Assert.Equal("garage", Application.loadedLevelName);
    }
}
