// The host's part: runs the stand-in's frames, plays the animator's clip events, takes the typed
// commands and prints the screen as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class Host
{
    /// <summary>
    /// Every Step advances the engine 0.02 seconds, and the "wait" command converts seconds into a
    /// count of these frames.
    /// </summary>
    private const float FrameTime = 0.02f;

    /// <summary>
    /// The events of the game animator's clips: after a trigger, each runs after its time.
    /// </summary>
    private static readonly Dictionary<string, (float time, Action<AnimationScript> run)[]> Clips =
        new Dictionary<string, (float, Action<AnimationScript>)[]>
        {
            // Each time is an offset from the trigger. For example, "Hit" seen at 3.00 s schedules
            // GunshotEffect at 4.00 s and Victory at 5.50 s.
            ["Treasure"] = new (float, Action<AnimationScript>)[] { (2f, a => a.Victory()) },
            ["Hit"] = new (float, Action<AnimationScript>)[] { (1f, a => a.GunshotEffect()), (2.5f, a => a.Victory()) },
            ["HitFast"] = new (float, Action<AnimationScript>)[] { (0.3f, a => a.GunshotEffect()), (0.8f, a => a.Victory()) },
            ["Miss"] = new (float, Action<AnimationScript>)[] { (1f, a => a.GunshotEffect()), (2.5f, a => a.GameOver()) },
            ["MissFast"] = new (float, Action<AnimationScript>)[] { (0.3f, a => a.GunshotEffect()), (0.8f, a => a.GameOver()) },
            ["Death"] = new (float, Action<AnimationScript>)[] { (2f, a => a.GameOver()) },
            ["DeathFast"] = new (float, Action<AnimationScript>)[] { (0.7f, a => a.GameOver()) },
            ["Crown"] = new (float, Action<AnimationScript>)[] { (5f, a => a.BackToMainMenu()) },
            ["Step"] = new (float, Action<AnimationScript>)[] { (0.1f, a => a.PlaySoundEffect(SFX.PlayerStep)) },
            ["HitWall"] = new (float, Action<AnimationScript>)[] { (0.1f, a => a.PlaySoundEffect(SFX.PlayerBonk)) },
            ["Begin"] = new (float, Action<AnimationScript>)[] { (0.5f, a => a.PlayLoop(SFX.TorchLoop)) },
            ["BeginGun"] = new (float, Action<AnimationScript>)[] { (0.5f, a => a.PlayLoop(SFX.TorchLoop)) },
        };

    public readonly GameScene scene;
    /// <summary>
    /// These are pending clip events with absolute due times, added by OnAnimatorChanged and
    /// drained by Step.
    /// </summary>
    private readonly List<(float time, Action<AnimationScript> run)> clipEvents = new List<(float, Action<AnimationScript>)>();
    /// <summary>
    /// Sounds, animator changes and console output collect here until the next Screen call reports
    /// and then clears them.
    /// </summary>
    private readonly List<string> sounds = new List<string>();
    private readonly List<string> animations = new List<string>();
    private readonly StringBuilder messages = new StringBuilder();

    public Host(bool editorScene)
    {
        // The engine is reset before the scene is built, so a new Host starts from an empty
        // engine. The hooks are set afterwards, so the build itself reports nothing.
        Engine.Reset();
        scene = new GameScene(editorScene);
        AudioSource.Started = source => sounds.Add(source.clip == null ? "(no clip)" : source.clip.name);
        Animator.Changed = OnAnimatorChanged;
        // Loading the scene and its first frame run inside Capture, so any start-up output appears
        // in the first screen.
        Capture(() =>
        {
            Engine.LoadScene();
            Step();
        });
    }

    public GameScript Game => scene.game;

    private void OnAnimatorChanged(Animator animator, string change)
    {
        // Every animator's change is recorded for the "Animator" line, but only changes of the
        // game animator whose name is a clip key schedule events.
        animations.Add(animator.name + ": " + change);
        if (animator == scene.gameAnimator && Clips.TryGetValue(change, out var events))
        {
            clipEvents.AddRange(events.Select(e => (Time.time + e.time, e.run)));
        }
    }

    /// <summary>
    /// One frame of the engine, then the clip events that are due.
    /// </summary>
    private void Step()
    {
        Engine.Frame(FrameTime);
        // The due events are copied with ToList before any run. Removing them from clipEvents is
        // safe, and events scheduled while they run wait for a later Step.
        foreach (var clipEvent in clipEvents.Where(e => e.time <= Time.time).OrderBy(e => e.time).ToList())
        {
            clipEvents.Remove(clipEvent);
            // Each event runs inside Try, so an exception is logged and the remaining due events
            // still run.
            Try(() => clipEvent.run(scene.animationScript));
        }
    }

    private static void Try(Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Console output is redirected while the action runs. The finally block restores the console
    /// and keeps the captured text even if the action throws.
    /// </summary>
    private void Capture(Action action)
    {
        TextWriter console = Console.Out;
        var writer = new StringWriter();
        Console.SetOut(writer);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
            messages.Append(writer);
        }
    }

    /// <summary>
    /// Runs one typed command, at least one frame, and returns the screen after it.
    /// </summary>
    public string Run(string command)
    {
        // The screen is built after Capture restores the console, so it includes everything the
        // command printed.
        Capture(() => Execute(command.Trim()));
        return Screen();
    }

    private void Execute(string command)
    {
        // The command splits at its first space into a verb and the rest, so labels after the verb
        // may contain spaces.
        string[] words = command.Split(' ', 2);
        string rest = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "key":
                Input.PressKey(Enum.Parse<KeyCode>(rest, true));
                break;
            case "click":
                Use<Button>(rest, button => button.onClick.Invoke());
                break;
            case "toggle":
                // The state is the last word, and everything before it is the label, as in "toggle
                // Fast animations on". Any word other than "on" turns the toggle off.
                int space = rest.LastIndexOf(' ');
                Use<Toggle>(rest.Substring(0, space), toggle => toggle.isOn = rest.Substring(space + 1) == "on");
                break;
            case "type":
                // The field name is the first word, so only field names without spaces can be
                // targeted. The remaining text may be empty.
                string[] parts = rest.Split(' ', 2);
                string text = parts.Length > 1 ? parts[1] : "";
                Use<InputField>(parts[0], input =>
                {
                    input.text = text;
                    input.onEndEdit.Invoke(text);
                });
                break;
            case "pick":
                string[] pick = rest.Split(' ');
                Use<Dropdown>(pick[0], dropdown => dropdown.value = int.Parse(pick[1]));
                break;
            case "mouse":
                Mouse(rest.Split(' '));
                break;
            case "wait":
                // One frame is taken off because the Step after the switch adds it back. For
                // example, "wait 1" runs 49 frames here plus 1, 50 in all, and "wait 0" still runs
                // one frame.
                int frames = (int)Math.Ceiling(float.Parse(rest, CultureInfo.InvariantCulture) / FrameTime) - 1;
                for (int i = 0; i < frames; i++) Step();
                break;
            default:
                Console.WriteLine("Unknown command: " + command);
                // An unknown command returns before the Step, so it advances no time.
                return;
        }
        Step();
    }

    private static void Mouse(string[] words)
    {
        // Accepts "move X Y", or "down" or another word followed by a button and X Y. "right" or
        // "1" means button 1 and anything else means 0; any verb other than "down" releases the
        // button.
        float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
        if (words[0] == "move")
        {
            Input.mousePosition = new Vector3(Number(1), Number(2));
            return;
        }
        Input.mousePosition = new Vector3(Number(2), Number(3));
        int button = words[1] == "right" || words[1] == "1" ? 1 : 0;
        if (words[0] == "down") Input.PressMouseButton(button);
        else Input.ReleaseMouseButton(button);
    }

    /// <summary>
    /// Finds a usable control by its label or its object's name; "LABEL #N" picks the n-th alike.
    /// </summary>
    private void Use<T>(string label, Action<T> use) where T : Component
    {
        // A suffix such as "Retry #2" picks the second matching visible control, in the order of
        // the depth-first walk from the roots.
        int n = 1;
        int hash = label.LastIndexOf(" #", StringComparison.Ordinal);
        if (hash >= 0)
        {
            n = int.Parse(label.Substring(hash + 2));
            label = label.Substring(0, hash);
        }
        // The label or the object's name may match, both case-insensitively, so a button can also
        // be reached by the name of its sprite.
        T control = Usable<T>().Where(c => Label(c).Equals(label, StringComparison.OrdinalIgnoreCase) ||
                                           c.name.Equals(label, StringComparison.OrdinalIgnoreCase)).Skip(n - 1).FirstOrDefault();
        if (control == null) Console.WriteLine("Nothing to use called " + label);
        else Try(() => use(control));
    }

    private static string Label(Component control)
    {
        // Only direct children are checked for a "Label" text. Without one, the name of the
        // control's own image sprite is used, and otherwise the object's name.
        Text label = control.transform.Cast<Transform>().Select(t => t.GetComponent<Text>()).FirstOrDefault(t => t != null && t.name == "Label");
        if (label != null) return label.text;
        Image image = control.GetComponent<Image>();
        return image != null && image.sprite != null ? image.sprite.name : control.name;
    }

    /// <summary>
    /// What can be seen: active objects, without the game's HUD while a menu covers it and without
    /// panels animated shut.
    /// </summary>
    private List<GameObject> Visible()
    {
        var visible = new List<GameObject>();
        foreach (GameObject root in Engine.Roots) Collect(root, visible);
        return visible;
    }

    private void Collect(GameObject go, List<GameObject> visible)
    {
        // The HUD counts as covered in the editor scene, or while the menu background is active.
        // Its whole subtree is then left out, not just the HUD object.
        bool covered = go == scene.hud && (scene.editor != null || scene.background.activeSelf);
        // Animated panels are shut while their Animator's "open" bool is false, and their children
        // are skipped too.
        bool shut = scene.animatedPanels.Contains(go) && !go.GetComponent<Animator>().GetBool("open");
        if (!go.activeSelf || covered || shut) return;
        visible.Add(go);
        foreach (Transform child in go.transform) Collect(child.gameObject, visible);
    }

    private IEnumerable<T> Usable<T>()
    {
        return Visible().Select(go => go.GetComponent<T>()).Where(c => c != null);
    }

    public string Screen()
    {
        List<GameObject> visible = Visible();
        var screen = new StringBuilder($"--- {Time.time:0.00}s\n");
        void Line(string title, IEnumerable<string> items)
        {
            if (items.Any()) screen.Append(title + ": " + string.Join(", ", items) + "\n");
        }

        // Regular panels are listed before animated ones, and the loading screen is reported only
        // while its "loading" bool is set.
        var panels = scene.panels.Where(visible.Contains).Select(p => p.name).ToList();
        if (scene.loadingScreen.GetComponent<Animator>().GetBool("loading")) panels.Add("Loading screen (fading)");
        Line("Panels", panels.Concat(scene.animatedPanels.Where(visible.Contains).Select(p => p.name)));
        if (scene.background != null && visible.Contains(scene.background))
        {
            // The last image under the background is treated as the top one. Its alpha is capped
            // at 1 for display.
            Image top = scene.background.GetComponentsInChildren<Image>().Last();
            Line("Background", new[] { $"{top.name} on top (alpha {Math.Min(1f, top.color.a):0.00})" }
                .Concat(scene.background.GetComponentsInChildren<SpriteRenderer>().Select(r => r.name + " " + r.sprite?.name)));
        }
        // "Label" and "Count" texts are reported with their controls or shelves, and empty texts
        // are skipped.
        Line("Texts", Usable<Text>().Where(t => t.name != "Label" && t.name != "Count" && t.text != "").Select(t => $"{t.name}: \"{t.text}\""));
        Line("Pictures", scene.pictures.Where(p => visible.Contains(p.gameObject)).Select(p => p.name + " " + p.sprite?.name));
        if (scene.shelves != null && visible.Contains(scene.shelves.gameObject)) Line("Shelves", Shelves());
        if (scene.templePages != null && visible.Contains(scene.templePages.gameObject))
            Line("Temple page", new[] { ((int)Math.Round(-scene.templePages.localPosition.x / 1500f)).ToString() });
        if (scene.previewer != null && visible.Contains(scene.previewer.gameObject)) Preview(screen);
        // The maze is drawn in the editor scene or whenever the menu background is off.
        if (scene.editor != null || !scene.background.activeSelf) Maze(screen, visible);
        Line("Log", Usable<LogItemScript>().Where(l => l.transform.parent == scene.logContent).Select(LogEntry));
        Line("Buttons", Usable<Button>().Select(ButtonLabel));
        Line("Toggles", Usable<Toggle>().Select(t => Label(t) + (t.isOn ? " on" : " off")));
        Line("Inputs", Usable<InputField>().Select(i => $"{i.name} \"{i.text}\""));
        Line("Dropdowns", Usable<Dropdown>().Select(d => d.name + " " + (d.options.Count > d.value ? d.options[d.value].text : "-")));
        Line("Sounds", sounds);
        Line("Animator", animations);
        screen.Append(messages);
        // Reported sounds, animator changes and messages are cleared, so each screen shows only
        // what happened since the last one.
        sounds.Clear();
        animations.Clear();
        messages.Clear();
        return screen.ToString();
    }

    private static string ButtonLabel(Button button)
    {
        Animator animator = button.GetComponent<Animator>();
        // A button whose Animator has "locked" set is shown as locked, and one tinted with the
        // selected colour gets " *".
        bool locked = animator != null && animator.GetBool("locked");
        bool selected = button.image != null && button.image.color == GameScene.Selected;
        return Label(button) + (locked ? " (locked)" : "") + (selected ? " *" : "");
    }

    private IEnumerable<string> Shelves()
    {
        return scene.shelves.Cast<Transform>().Select(shelf => "[" + string.Join(", ", shelf.Cast<Transform>().Select(trophy =>
        {
            Text count = trophy.GetComponentInChildren<Text>();
            // A trophy shows its sprite name, followed by its count text only when that text is
            // not empty.
            return trophy.GetComponent<Image>().sprite.name + (count != null && count.text != "" ? " " + count.text : "");
        })) + "]");
    }

    private void Preview(StringBuilder screen)
    {
        Transform layout = scene.previewer.layout.transform;
        // The preview is assumed square: 25 tiles give 5 rows of 5, read in child order.
        int size = (int)Math.Round(Math.Sqrt(layout.childCount));
        for (int row = 0; row < size; row++)
        {
            var tiles = Enumerable.Range(row * size, size).Select(i => layout.GetChild(i).GetComponent<Image>().sprite.name);
            screen.Append("Preview | " + string.Join(" ", tiles) + "\n");
        }
    }

    /// <summary>
    /// The maze tilemap, top row first: maze tiles by their connection value, borders as #, and ~
    /// after a puddle. Then the icons with their cells and the trails.
    /// </summary>
    private void Maze(StringBuilder screen, List<GameObject> visible)
    {
        MapData map = Game.mapData;
        // The bounds include one border ring around the maze. For size 5 they run from -3 to 3,
        // seven columns. For size 4 they run from -3 to 2, six columns.
        int low = -map.size / 2 - 1;
        int high = map.size / 2 + map.size % 2;
        for (int y = high; y >= low; y--)
        {
            screen.Append("Maze |");
            for (int x = low; x <= high; x++)
            {
                var cell = new Vector3Int(x, y, 0);
                string tile = Game.mazeTilemap.GetTile(cell)?.name ?? " ";
                // An empty cell prints a space, and a cell holding an obstacle tile gets "~" after
                // its character.
                screen.Append(" " + (tile.Length == 1 ? tile : "#") + (Game.obstacleTilemap.GetTile(cell) != null ? "~" : " "));
            }
            screen.Append("\n");
        }
        // World positions are floored and shifted by half the size. With size 5, an x of 0.5
        // becomes cell 2.
        string Cell(Vector3 position) =>
            $"({Mathf.FloorToInt(position.x) + map.size / 2},{Mathf.FloorToInt(position.y) + map.size / 2})";
        var icons = scene.icons.Where(visible.Contains).Select(icon =>
        {
            SpriteRenderer renderer = icon.GetComponent<SpriteRenderer>();
            string sprite = renderer.sprite.name == icon.name ? "" : " " + renderer.sprite.name;
            // An icon whose sprite alpha is below 1 is marked "faded".
            return icon.name + " " + Cell(icon.transform.position) + sprite + (renderer.color.a < 1f ? " faded" : "");
        });
        screen.Append(icons.Any() ? "Icons: " + string.Join(", ", icons) + "\n" : "");
        foreach (LineRenderer trail in scene.trails.Where(t => visible.Contains(t.gameObject)))
        {
            var cells = Enumerable.Range(0, trail.positionCount).Select(i => Cell(trail.GetPosition(i)));
            screen.Append(trail.name + ": " + string.Join(" ", cells) + "\n");
        }
    }

    private static string LogEntry(LogItemScript item)
    {
        float side = item.imageObject.transform.localPosition.y;
        // The log icon's local y says who moved: above 0 is the player, below 0 the monster, and
        // exactly 0 is shown as "-".
        string who = side > 0 ? "you" : side < 0 ? "monster" : "-";
        return who + " " + item.imageObject.GetComponent<Image>().sprite.name;
    }
}
