/*
 * Base for the test classes. Its constructor copies every .txt file under the nearest Assets
 * folder above the test binaries into a new temporary folder, makes that folder the current
 * directory and seeds the random generator with 7. Dispose switches back to the old directory and
 * deletes the folder. Parallel runs are disabled because the current directory is shared by the
 * whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test plays in a fresh folder that holds the maps, through the example host as a player
/// types into it.
/// </summary>
public abstract class Session : IDisposable
{
    private readonly string home = Directory.GetCurrentDirectory();
    private readonly string folder = Path.Combine(Path.GetTempPath(), "maze-" + Guid.NewGuid());
    protected Host host;
    protected string screen;

    protected Session()
    {
        string root = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "Assets"))) root = Path.GetDirectoryName(root);
        foreach (string file in Directory.GetFiles(Path.Combine(root, "Assets"), "*.txt", SearchOption.AllDirectories))
        {
            // Each copy keeps its path relative to the root, so maps land under
            // Assets/Resources/Maps, where the tests read and write them.
            string copy = Path.Combine(folder, Path.GetRelativePath(root, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        Directory.SetCurrentDirectory(folder);
        UnityEngine.Random.InitState(7);
    }

    protected GameScript Game => host.Game;

    protected void Start(bool editor = false)
    {
        host = new Host(editor);
        screen = host.Screen();
    }

    protected string Run(params string[] commands)
    {
        foreach (string command in commands) screen = host.Run(command);
        return screen;
    }

    protected void StartLevel(int level)
    {
        // Storing level - 1 as beaten unlocks the requested level; the 1.1-second wait covers the
        // one-second start delay.
        PlayerPrefs.SetInt("UnlockedLevels", level - 1);
        Start();
        Run("click Play", "click Campaign", "click " + level, "wait 1.1");
    }

    /// <summary>
    /// The keys that walk the shortest path between two cells.
    /// </summary>
    protected string[] Walk(Vector2Int from, Vector2Int to)
    {
        List<Vector2Int> path = Game.mapData.PathFind(from, to);
        // PathFind lists cells from the target back, so reversing gives walking order; it returns
        // null when from equals to, so Walk needs two distinct cells.
        path.Reverse();
        var keys = new List<string>();
        foreach (Vector2Int step in path)
        {
            // Each step is compared with the previous cell: x up gives D, x down A, y up W,
            // otherwise S.
            keys.Add(step.x > from.x ? "key D" : step.x < from.x ? "key A" : step.y > from.y ? "key W" : "key S");
            from = step;
        }
        return keys.ToArray();
    }

    public void Dispose()
    {
        // Leaves the temporary folder before deleting it.
        Directory.SetCurrentDirectory(home);
        Directory.Delete(folder, true);
    }
}
