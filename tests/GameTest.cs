using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the host program on its menu for each test and reads its screen.</summary>
public abstract class GameTest
{
    private readonly StringBuilder screen;
    protected string chartFolder;

    protected GameTest()
    {
        var writer = new StringWriter();
        screen = writer.GetStringBuilder();
        Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        Program.Start(writer);
    }

    protected int Mark => screen.Length;
    protected string Since(int mark) => screen.ToString(mark, screen.Length - mark);

    /// <summary>Runs host commands and returns what the screen printed meanwhile.</summary>
    protected string Run(params string[] commands)
    {
        int mark = Mark;
        foreach (string command in commands) Program.Command(command);
        return Since(mark);
    }

    /// <summary>Steps the frames until the screen prints the text, and returns what it printed.</summary>
    protected string Until(string text)
    {
        int mark = Mark;
        for (int i = 0; i < 5000; i++)
        {
            int step = Mark;
            Engine.Step();
            if (Since(step).Contains(text)) return Since(mark);
        }
        throw new Exception("never printed: " + text);
    }

    /// <summary>Opens the stage, on the shipped chart or on one of the test's own.</summary>
    protected KianaMoveInEditor Stage(string chart = null)
    {
        if (chart != null)
        {
            chartFolder = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(chartFolder, "MusicDash"));
            File.WriteAllText(Path.Combine(chartFolder, "MusicDash", "StageEnermy.txt"), chart);
            Application.streamingAssetsPath = chartFolder;
        }
        SceneManager.LoadScene("Stage");
        Run("wait 0.02");
        return KianaMoveInEditor.instance;
    }

    protected static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();
    protected static string[] Lines(string printed, string text) => printed.Split('\n').Where(l => l.Contains(text)).ToArray();
    protected static float TimeOf(string line) => float.Parse(line.Substring(1, 6), CultureInfo.InvariantCulture);

    protected static string Entries(KianaMoveInEditor kiana)
    {
        var queue = (IEnumerable)typeof(KianaMoveInEditor).GetField("enermyList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kiana);
        return string.Join(",", queue.Cast<object>());
    }
}
