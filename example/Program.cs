/*
 * Runs the game as a console program: Build makes the one scene in code, with GameManager,
 * SaveLoad, eventGesture, playServices and an AudioSource on one object, plus the press, paddle,
 * ball, prefabs, HUD labels and panels. Main then runs a first frame and answers each line of
 * standard input with Do. Do either calls a GameManager method, sets a field through Set, or runs
 * frames for a number of seconds, and then reports with Status. Build, Do and Status are public so
 * the tests drive the game the same way.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

// Does the engine's part: builds the game's one scene in code, with blank placeholders for the
// art, runs its frames and takes the buttons and fields from standard input.
public static class Program
{
    static void Main(string[] args)
    {
        // One frame right after building runs Start on every active script, so saved data is
        // loaded before the first status line. After that, each input line is one command, until
        // the input ends.
        GameManager gm = Build(args);
        Engine.Frame();
        Console.WriteLine(Status(gm));
        for (string line; (line = Console.ReadLine()) != null;)
            Console.WriteLine(Do(gm, line));
    }

    //builds the scene; each argument field=value is set as the inspector sets it
    public static GameManager Build(params string[] args)
    {
        Engine.Reset();
        GameObject manager = new GameObject("GameManager");
        GameManager gm = manager.AddComponent<GameManager>();
        manager.AddComponent<SaveLoad>();
        manager.AddComponent<eventGesture>().GoverPanel = Panel("GameOver");
        manager.AddComponent<playServices>();
        manager.AddComponent<AudioSource>();
        // Arguments are applied before the press is made, so an endlessMode given here decides
        // whether the press gets its Pressa script. An argument that no field takes is printed and
        // skipped.
        foreach (string arg in args.Where(a => !Set(gm, a)))
            Console.WriteLine("unknown: " + arg);
        gm.pressa = new GameObject("Pressa");
        gm.pressa.transform.position = new Vector3(0, 5.9f, 0);
        if (!gm.endlessMode)
            gm.pressa.AddComponent<Pressa>();
        new GameObject("Paddle");
        gm.ballSprites = new[] { new Sprite { name = "ball" }, new Sprite { name = "specialBall" } };
        // The first ball lives in the scene. The second is kept out of it as the prefab that later
        // balls are copied from.
        Ball(gm, true);
        gm.ballPref = Ball(gm, false);
        // Level n holds 4 + 2n bricks, so levels 0, 1 and 2 hold 4, 6 and 8. Both arrays hold the
        // same three prefabs.
        gm.levelsPrefabs = gm.levelPrefabs = Enumerable.Range(0, 3).Select(n => Bricks("Level" + n, 4 + 2 * n)).ToArray();
        gm.linePref = Bricks("linePref", 5);
        gm.linePref.tag = "linePref";
        gm.endlessColors = new[] { new Color(1, 0, 0), new Color(0, 1, 0), new Color(0, 0, 1) };
        gm.myMoney = Label("Money");
        gm.scoreLBL = Label("Score");
        gm.lifeLBL = Label("Life");
        gm.freezLbl = Label("Freeze");
        gm.doubleballLbl = Label("DoubleBall");
        gm.bonusballNLbl = Label("SpecialBall");
        gm.levelCompletedPref = Panel("LevelCompleted");
        return gm;
    }

    static GameObject Ball(GameManager gm, bool inScene)
    {
        GameObject ball = new GameObject("Ball", inScene) { tag = "ball" };
        ball.transform.position = new Vector3(0, -3.15f, 0);
        ball.AddComponent<SpriteRenderer>().sprite = gm.ballSprites[0];
        ball.AddComponent<Rigidbody2D>().isKinematic = true;
        ball.AddComponent<BallScript>().ballInitialVelocity = 300;
        return ball;
    }

    //a prefab of bricks in rows of five
    static GameObject Bricks(string name, int count)
    {
        GameObject group = new GameObject(name, false);
        group.transform.position = new Vector3(0, 4.9f, 0);
        for (int i = 0; i < count; i++)
        {
            GameObject brick = new GameObject("Brick", false) { tag = "brick" };
            brick.AddComponent<SpriteRenderer>();
            brick.AddComponent<BoxCollider2D>();
            brick.transform.SetParent(group.transform, false);
            // Brick i goes in column i % 5 and row i / 5. For example, brick 7 lands at x = 2 ×
            // 0.6 − 1.2 = 0 and y = −0.3, and each row spans x from −1.2 to 1.2.
            brick.transform.localPosition = new Vector3(i % 5 * 0.6f - 1.2f, i / 5 * -0.3f, 0);
        }
        return group;
    }

    static Text Label(string name) => new GameObject(name).AddComponent<Text>();

    static GameObject Panel(string name)
    {
        GameObject panel = new GameObject(name);
        panel.SetActive(false);
        return panel;
    }

    //a button of GameManager, field=value or wait N; then one frame, or N seconds of frames
    public static string Do(GameManager gm, string line)
    {
        string[] words = line.Trim().Split(' ');
        // wait runs frames until the clock passes Time.time plus N. A frame is 1/64 s, so wait 1
        // from time 0 runs 65 frames. The number is read with a dot as the decimal sign, whatever
        // the machine's culture.
        if (words.Length == 2 && words[0] == "wait" && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
        {
            for (float end = Time.time + seconds; Time.time <= end;)
                Engine.Frame();
            return Status(gm);
        }
        // A line that exactly names a public instance method declared on GameManager is called
        // with no arguments. Any other line is tried as field=value.
        if (typeof(GameManager).GetMethod(line, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly) != null)
            Engine.Call(gm, line);
        else if (!Set(gm, line))
            return "unknown: " + line;
        Engine.Frame();
        return Status(gm);
    }

    //sets a public field of GameManager, or else of SaveLoad
    static bool Set(GameManager gm, string line)
    {
        // Only the first = splits the line, so the value may contain more. A name with no = or
        // with no matching field moves on to the next target. GameManager is tried first, so a
        // name found on both sets only GameManager's field.
        string[] pair = line.Split('=', 2);
        foreach (Component target in new Component[] { gm, gm.GetComponent<SaveLoad>() })
        {
            FieldInfo field = target.GetType().GetField(pair[0]);
            if (field == null || pair.Length < 2)
                continue;
            try
            {
                // An int[] field takes a comma list, so bonus=1,0,3 gives {1, 0, 3}. Other fields
                // are converted with the invariant culture. A value that fails to convert returns
                // false at once, without trying SaveLoad.
                field.SetValue(target, field.FieldType == typeof(int[])
                    ? pair[1].Split(',').Select(int.Parse).ToArray()
                    : Convert.ChangeType(pair[1], field.FieldType, CultureInfo.InvariantCulture));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        return false;
    }

    //what the player sees
    public static string Status(GameManager gm)
    {
        // Counts come from the scene's tag search, so only active objects in the scene are counted
        // and prefabs are not.
        int Found(string tag) => GameObject.FindGameObjectsWithTag(tag).Length;
        string Shown(GameObject panel) => panel.activeSelf ? "shown" : "hidden";
        return string.Join(" | ", "money " + gm.myMoney.text, gm.scoreLBL.text, gm.lifeLBL.text,
            "freeze " + gm.freezLbl.text + " double " + gm.doubleballLbl.text + " special " + gm.bonusballNLbl.text,
            "level " + gm.playLevel, "canPlay " + gm.canPlay, "completed " + Shown(gm.levelCompletedPref),
            "game over " + Shown(gm.GetComponent<eventGesture>().GoverPanel),
            "bricks " + Found("brick") + " inGameBricks " + gm.inGameBricks, "rows " + Found("linePref"), "balls " + Found("ball"),
            "press " + gm.pressa.transform.position.y.ToString("0.##", CultureInfo.InvariantCulture),
            "paddle " + GameObject.Find("Paddle").transform.localScale);
    }
}
