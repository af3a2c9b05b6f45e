/*
 * Tests the game end to end through the host program. Each test builds a fresh scene with
 * Program.Build and runs one frame, so every script's Start reads the saved values; it then sends
 * commands through Program.Do and checks the scene, the HUD texts, PlayerPrefs and the
 * leaderboard. Saved values are planted with PlayerPrefs before Start, because Start reads them in
 * that first frame. The tests share static state in Engine, PlayerPrefs and Social, so parallel
 * runs are turned off, and the constructor clears those stores before each test.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    public GameTests()
    {
        // This clears the values held in memory. Once loaded, they are never read from the file
        // again, so a file written by Save in an earlier test does not come back.
        PlayerPrefs.DeleteAll();
        Social.leaderboards.Clear();
    }

    static GameManager Start(params string[] args)
    {
        GameManager gm = Program.Build(args);
        Engine.Frame();
        return gm;
    }

    static void Do(GameManager gm, params string[] lines)
    {
        foreach (string line in lines)
            Program.Do(gm, line);
    }

    static GameObject[] Found(string tag) => GameObject.FindGameObjectsWithTag(tag);

    [Fact]
    public void LevelStartBuildsTheSavedLevelInThePress()
    {
        PlayerPrefs.SetInt("aa", 1);
        PlayerPrefs.SetFloat("money", 30);
        PlayerPrefs.SetInt("bonus1", 2);
        PlayerPrefs.SetFloat("music", 0.8f);
        GameManager gm = Start();
        // Saved level 1 is Level1, which is built with 4 + 2 × 1 = 6 bricks.
        Assert.Equal(6, Found("brick").Length);
        Assert.Equal(6, gm.inGameBricks);
        Assert.Equal(30, gm.money);
        Assert.Equal(2, gm.bonus[1]);
        Transform level = gm.pressa.transform.GetChild(0);
        Assert.Equal("Level1(Clone)", level.name);
        // The prefab stands at y 4.9 and the press at 5.9, so keeping the world position under the
        // press is expected to give a local y of 4.9 − 5.9 = −1.
        Assert.Equal(-1, level.localPosition.y);
        Assert.Equal(0.8f, gm.GetComponent<AudioSource>().volume);
    }

    static float PressY(GameManager gm) => gm.pressa.transform.position.y;

    [Fact]
    public void EndlessStartBuildsEightColouredRows()
    {
        PlayerPrefs.SetFloat("music", 0.8f);
        PlayerPrefs.SetFloat("sounds", 0.7f);
        GameManager gm = Start("endlessMode=true");
        float[] rows = Found("linePref").Select(r => r.transform.localPosition.y).OrderByDescending(y => y).ToArray();
        Assert.Equal(8, rows.Length);
        for (int i = 0; i < 8; i++)
            Assert.Equal(-1 - 0.3 * i, rows[i], 3);
        Assert.All(Found("brick"), b => Assert.Contains(b.GetComponent<SpriteRenderer>().color, gm.endlessColors));
        Assert.Equal(0.8f, gm.GetComponent<AudioSource>().volume);
        Assert.Equal(0.7f, gm.sounds);
    }

    [Fact]
    public void HudShowsMoneyScoreLivesAndBonuses()
    {
        PlayerPrefs.SetFloat("money", 30);
        PlayerPrefs.SetInt("bonus2", 3);
        GameManager gm = Start("score=40");
        Assert.Equal(new[] { "30", "SCORE: 40", "x1", "0", "0", "3" },
            new[] { gm.myMoney, gm.scoreLBL, gm.lifeLBL, gm.freezLbl, gm.doubleballLbl, gm.bonusballNLbl }.Select(t => t.text));
    }

    [Fact]
    public void SavedGameIsPlayedAtTheNextStart()
    {
        // playLevel 2 is the last prefab, with 8 bricks, and the next Start is expected to build
        // it from the saved data.
        Do(Start(), "playLevel=2", "money=80", "bonus=1,0,3", "SaveGame");
        GameManager gm = Start();
        Assert.Equal(8, gm.inGameBricks);
        Assert.Equal(80, gm.money);
        Assert.Equal(new[] { 1, 0, 3 }, gm.bonus);
    }

    [Fact]
    public void GameOverShowsThePanelAndPostsTheScore()
    {
        GameManager gm = Start("score=40");
        Do(gm, "life=0");
        Assert.True(gm.GetComponent<eventGesture>().GoverPanel.activeSelf);
        Assert.False(gm.canPlay);
        // classifica is the board name that playServices reports to.
        Assert.Equal(40, Social.leaderboards["classifica"]);
        Assert.Equal(40, PlayerPrefs.GetInt("bestScore"));
    }

    [Fact]
    public void LevelCompletedSavesTheNextLevelAndPaysFive()
    {
        GameManager gm = Start("score=40");
        // The press is moved down to 5 so the test can see it put back at 5.9.
        gm.pressa.transform.position = new Vector3(0, 5, 0);
        Do(gm, "money=100", "inGameBricks=0");
        Assert.Equal(1, PlayerPrefs.GetInt("aa"));
        Assert.True(gm.levelCompletedPref.activeSelf);
        Assert.Equal(105, gm.money);
        Assert.Equal(105, PlayerPrefs.GetFloat("money"));
        Assert.Empty(Found("ball"));
        Assert.Equal(5.9, PressY(gm), 3);
        // Pressa starts a 120 s wait at Start, so a timer more than 119 s ahead shows that the
        // wait was started again.
        Assert.True(gm.pressa.GetComponent<Pressa>().timer > Time.time + 119);
        Assert.Equal(40, Social.leaderboards["classifica"]);
    }

    [Fact]
    public void NextLevelBuildsItOrGoesToTheMenuPastTheLast()
    {
        GameManager gm = Start();
        Do(gm, "inGameBricks=0", "nextLevel");
        Assert.Equal("Level1(Clone)", gm.pressa.transform.GetChild(1).name);
        Assert.NotNull(GameObject.Find("Ball"));
        Assert.True(gm.canPlay);
        Assert.False(gm.levelCompletedPref.activeSelf);
        // With playLevel 2, the completed level is the last of the three, so the next one is
        // expected to open the main menu and save level 3.
        Do(gm, "playLevel=2", "canPlay=true", "inGameBricks=0", "nextLevel");
        Assert.Equal("mainMenu", UnityEngine.SceneManagement.SceneManager.loadedScene);
        Assert.Equal(3, PlayerPrefs.GetInt("aa"));
    }

    [Fact]
    public void RestartLevelBuildsItAgainFromScratch()
    {
        GameManager gm = Start();
        Do(gm, "life=0", "restartLevel");
        // Level 0 has 4 bricks. The test also expects exactly one ball and life back at 1.
        Assert.Equal(4, Found("brick").Length);
        Assert.Equal(4, gm.inGameBricks);
        Assert.Single(Found("ball"));
        Assert.NotNull(GameObject.Find("Ball"));
        Assert.Equal(1, gm.life);
        gm = Start("endlessMode=true");
        Do(gm, "wait 20", "restartLevel");
        Assert.Equal(8, Found("linePref").Length);
    }

    [Fact]
    public void RespawnCostsFiftyAndNothingHappensBelow()
    {
        GameManager gm = Start();
        gm.pressa.transform.position = new Vector3(0, 5, 0);
        // Respawn is expected to cost 50: with 40 nothing changes, and with 120 it leaves 70.
        Do(gm, "money=40", "life=0", "Respawn");
        Assert.Equal(0, gm.life);
        Assert.Equal(40, gm.money);
        Do(gm, "money=120", "Respawn");
        Assert.Equal(70, gm.money);
        Assert.Equal(1, gm.life);
        Assert.Single(Found("ball"));
        Assert.False(gm.GetComponent<eventGesture>().GoverPanel.activeSelf);
        Assert.Equal(5.9, PressY(gm), 3);
        gm = Start("endlessMode=true");
        Do(gm, "wait 20", "money=50", "Respawn");
        Assert.Equal(8, Found("linePref").Length);
    }

    [Fact]
    public void FreezeReplacesThePressTimerOrDelaysTheRows()
    {
        PlayerPrefs.SetInt("bonus0", 2);
        PlayerPrefs.SetInt("bonusLevel0", 2);
        GameManager gm = Start();
        // With freeze level 2, the press is expected to stay put until past 41 s and drop once by
        // 42 s, well before its usual first drop at 120 s.
        Do(gm, "freezeWall", "wait 41");
        Assert.Equal(5.9, PressY(gm), 3);
        Do(gm, "wait 1");
        Assert.Equal(5.6, PressY(gm), 3);
        gm = Start("endlessMode=true");
        // In endless mode, the ninth row is expected to appear between 61 s and 62 s.
        Do(gm, "freezeWall", "wait 61");
        Assert.Equal(8, Found("linePref").Length);
        Do(gm, "wait 1");
        Assert.Equal(9, Found("linePref").Length);
    }

    [Fact]
    public void BonusesDoNothingWithNoneLeft()
    {
        GameManager gm = Start();
        Do(gm, "freezeWall", "doubleBall", "activateSpecialBall");
        // Pressa's Start ran at time 0, so a timer no bonus has touched is still 0 + 120.
        Assert.Equal(120, gm.pressa.GetComponent<Pressa>().timer);
        Assert.Single(Found("ball"));
        Assert.False(gm.specialBall);
    }

    [Fact]
    public void DoubleBallAddsPushedCopiesAlsoAfterARespawn()
    {
        PlayerPrefs.SetInt("bonus1", 2);
        PlayerPrefs.SetInt("bonusLevel1", 1);
        PlayerPrefs.SetFloat("money", 50);
        GameManager gm = Start();
        Do(gm, "doubleBall");
        Assert.Equal(3, gm.ingameBall);
        GameObject copy = Found("ball")[2];
        Assert.True(copy.GetComponent<BallScript>().ballInPlay);
        // Each copy is expected to get a push of ballInitialVelocity, which is 300, on both x and
        // y.
        Assert.Equal(new Vector3(300, 300, 0), copy.GetComponent<Rigidbody2D>().force);
        Do(gm, "Respawn", "doubleBall");
        Assert.Equal(3, Found("ball").Length);
    }

    [Fact]
    public void SpecialBallLastsEightPlusTwoPerLevel()
    {
        PlayerPrefs.SetInt("bonus2", 1);
        PlayerPrefs.SetInt("bonusLevel2", 1);
        GameManager gm = Start();
        // Level 1 is expected to give 8 + 2 × 1 = 10 s: at 9 s the ball still shows the special
        // sprite and the bricks are triggers, and at 10 s both are back to normal.
        Do(gm, "activateSpecialBall", "wait 9");
        Assert.Equal(gm.ballSprites[1], Found("ball")[0].GetComponent<SpriteRenderer>().sprite);
        Assert.All(Found("brick"), b => Assert.True(b.GetComponent<BoxCollider2D>().isTrigger));
        Do(gm, "wait 1");
        Assert.Equal(gm.ballSprites[0], Found("ball")[0].GetComponent<SpriteRenderer>().sprite);
        Assert.All(Found("brick"), b => Assert.False(b.GetComponent<BoxCollider2D>().isTrigger));
    }

    [Fact]
    public void PaddleGrowthEndsWithItsTimer()
    {
        GameManager gm = Start("paddleGrowthTimer=5", "paddleGrowth=true");
        Transform paddle = GameObject.Find("Paddle").transform;
        Assert.Equal(1, paddle.localScale.x);
        Do(gm, "wait 5");
        Assert.Equal(new Vector3(0.4f, 0.3f, 1), paddle.localScale);
    }

    [Fact]
    public void EndlessRowsDropEmptiedGoAndTooLowEndsTheGame()
    {
        GameManager gm = Start("endlessMode=true");
        GameObject emptied = Found("linePref")[3];
        for (int i = 0; i < emptied.transform.childCount; i++)
            GameObject.Destroy(emptied.transform.GetChild(i).gameObject);
        Do(gm, "wait 20");
        Assert.DoesNotContain(emptied, Found("linePref"));
        // The emptied row is expected to be gone, leaving a gap at −2.2, while the other rows go
        // down to −3.4.
        Assert.Equal(new[] { -1, -1.3, -1.6, -1.9, -2.5, -2.8, -3.1, -3.4 },
            Found("linePref").Select(r => System.Math.Round(r.transform.localPosition.y, 3)).OrderDescending());
        // After 300 more seconds the game is expected to still go on with one life, and within 20
        // more seconds to stop.
        Do(gm, "wait 300");
        Assert.Equal(1, gm.life);
        Do(gm, "wait 20");
        Assert.False(gm.canPlay);
    }

    [Fact]
    public void PressDropsAfter120AndThenEvery20Seconds()
    {
        GameManager gm = Start();
        Do(gm, "wait 119");
        // Pressa sets its first drop 120 s after Start and each later drop 20 s after the last, so
        // the press sits at 5.9 until 119 s, at 5.6 at 120 s and at 5.3 at 140 s.
        Assert.Equal(5.9, PressY(gm), 3);
        Do(gm, "wait 1");
        Assert.Equal(5.6, PressY(gm), 3);
        Do(gm, "wait 20");
        Assert.Equal(5.3, PressY(gm), 3);
    }

    [Fact]
    public void SwitchLevelBuildsTheNextPrefabAtItsOwnPosition()
    {
        GameManager gm = Start();
        Do(gm, "switchLevel");
        Assert.Equal(1, gm.playLevel);
        GameObject level = GameObject.Find("Level1(Clone)");
        // The level built at start goes under the press, but this one is expected to stand alone
        // at the prefab's own height of 4.9.
        Assert.Equal(4.9, level.transform.position.y, 3);
        Assert.Null(level.transform.parent);
    }
}
