using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    public GameTests()
    {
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
        GameManager gm = Start();
        Assert.Equal(6, Found("brick").Length);
        Assert.Equal(6, gm.inGameBricks);
        Assert.Equal(30, gm.money);
        Assert.Equal(2, gm.bonus[1]);
        Transform level = gm.pressa.transform.GetChild(0);
        Assert.Equal("Level1(Clone)", level.name);
        Assert.Equal(-1, level.localPosition.y);
        Assert.Equal(0.5f, gm.GetComponent<AudioSource>().volume);
    }
}
