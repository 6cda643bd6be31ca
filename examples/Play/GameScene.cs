// The host's part: builds the Game and Editor scenes that Unity would load, every object the
// scripts' fields name, wired as those fields and the methods' names say. Art and audio are blank
// placeholders named after their role.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

public class GameScene
{
    /// <summary>
    /// Highlight colour given to the puzzle menu as its selected-button colour; Host.ButtonLabel
    /// compares a button image's colour with it to mark that button with " *".
    /// </summary>
    public static readonly Color Selected = Color.yellow;

    /// <summary>
    /// The public fields are the handles Host reads to find objects it reports or hides, such as
    /// the HUD, the background, the log content and the temple pages.
    /// </summary>
    public GameScript game;
    public Animator gameAnimator;
    public AnimationScript animationScript;
    public GameObject hud;
    public GameObject background;
    public GameObject loadingScreen;
    public MovementLoggerScript logger;
    public RectTransform logContent;
    public RectTransform templePages;
    public Transform shelves;
    public MapPreviewer previewer;
    public MapEditorScript editor;
    /// <summary>
    /// Objects listed here appear on the Host's "Panels" line while visible; Panel and Menu
    /// register into it, and a few objects are added directly.
    /// </summary>
    public readonly List<GameObject> panels = new List<GameObject>();
    /// <summary>
    /// Objects here are listed separately by the Host and count as hidden while their Animator bool
    /// "open" is false, even if active.
    /// </summary>
    public readonly List<GameObject> animatedPanels = new List<GameObject>();
    /// <summary>
    /// Sprite objects that Host.Maze prints with their grid cell; each starts inactive.
    /// </summary>
    public readonly List<GameObject> icons = new List<GameObject>();
    public readonly List<LineRenderer> trails = new List<LineRenderer>();
    public readonly List<Image> pictures = new List<Image>();

    /// <summary>
    /// Inactive root that holds the templates (log item, shelf, trophy, map buttons, preview tile).
    /// Because it is inactive, the Host's visibility walk skips its whole subtree, so the templates
    /// are never listed or usable.
    /// </summary>
    private GameObject prefabs;

    /// <summary>
    /// The order matters: BuildWorld assigns game, and the HUD, menus and editor bind buttons to
    /// game's methods, which needs a non-null instance. Only one of BuildEditor or BuildMenus runs,
    /// so background and the menu fields stay null in the editor scene and editor stays null in the
    /// game scene.
    /// </summary>
    public GameScene(bool editorScene)
    {
        prefabs = Make("Prefabs", null, false);
        new GameObject("Main Camera").AddComponent<Camera>();
        BuildAudio();
        BuildWorld();
        BuildHud();
        if (editorScene)
        {
            BuildEditor();
        }
        else
        {
            BuildMenus();
        }
    }

    /// <summary>
    /// A null parent leaves the object at the root. With active false the object and its subtree
    /// start hidden until a script enables it.
    /// </summary>
    public static GameObject Make(string name, Transform parent, bool active = true)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Sets serialized fields by name, as the inspector does.
    /// </summary>
    public static T Wire<T>(T target, params (string field, object value)[] fields)
    {
        // Reflection looks only on the static type T, public or not. A misspelt field name throws
        // here, so a wiring mistake stops the build instead of leaving a field null. A value of
        // the wrong type is rejected by FieldInfo.SetValue.
        foreach (var (field, value) in fields)
        {
            var info = typeof(T).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
                                                 System.Reflection.BindingFlags.NonPublic);
            if (info == null) throw new ArgumentException(typeof(T).Name + " has no field " + field);
            info.SetValue(target, value);
        }
        // Returning the target lets a call be nested in another Wire, as with the level selection
        // script.
        return target;
    }

    public static Sprite Art(string name)
    {
        // The placeholder sprite carries only a name, and that name is what the Host prints
        // wherever a sprite is shown.
        return new Sprite { name = name };
    }

    private static Sprite[] Arts(string prefix, int count)
    {
        // Names are the prefix plus a zero-based index, so Arts("Flame ", 3) gives "Flame 0",
        // "Flame 1" and "Flame 2".
        return Enumerable.Range(0, count).Select(i => Art(prefix + i)).ToArray();
    }

    private static Text MakeText(string name, Transform parent, string text = "")
    {
        Text label = Make(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    public static Button MakeButton(string label, Transform parent, Action onClick = null)
    {
        GameObject go = Make(label, parent);
        go.AddComponent<Image>();
        Button button = go.AddComponent<Button>();
        // The child text is named "Label" because Host.Label finds a control's label through a
        // direct child with that name.
        MakeText("Label", go.transform, label);
        // The callback is optional because some buttons get their listener later, after the script
        // it calls has been created.
        if (onClick != null) button.onClick.AddListener(onClick);
        return button;
    }

    private GameObject Panel(string name, Transform parent, bool active = false)
    {
        // Panels start inactive unless asked otherwise. Registering them lets the Host name them
        // on its "Panels" line.
        GameObject panel = Make(name, parent, active);
        panels.Add(panel);
        return panel;
    }

    private GameObject Icon(string name, Transform parent, Sprite sprite)
    {
        GameObject icon = Make(name, parent, false);
        // The sprite is named after the icon's role. Host.Maze adds the sprite name only when it
        // differs from the object's name.
        icon.AddComponent<SpriteRenderer>().sprite = sprite;
        icons.Add(icon);
        return icon;
    }

    private void BuildAudio()
    {
        // Each SFX value gets one type with a single one-second clip named after the value, so the
        // Host's "Sounds" line shows which effect started.
        var types = Enum.GetValues<SFX>().Select(sfx => new SFXType
        {
            type = sfx, volume = 1f, pitchVariation = 0.1f,
            clips = new List<AudioClip> { new AudioClip { name = sfx.ToString(), length = 1f } }
        });
        // The list is materialised here because the query above is lazy.
        new GameObject("Audio").AddComponent<AudioManager>().sfxTypes = types.ToList();
    }

    private void BuildWorld()
    {
        GameObject gameObject = new GameObject("Game");
        game = gameObject.AddComponent<GameScript>();
        Transform scaler = Make("Scaler", null).transform;
        // The tilemaps and trails are children of Grid, and the Host converts their positions into
        // maze cells.
        GameObject grid = Make("Grid", scaler);
        Tilemap maze = Make("Maze", grid.transform).AddComponent<Tilemap>();
        Tilemap obstacles = Make("Obstacles", grid.transform).AddComponent<Tilemap>();

        var tileset = new TilesetSO
        {
            MazeTiles = Enumerable.Range(0, 16).Select(i => new Tile { name = i.ToString("X") }).ToArray(),
            TopBorderTiles = Borders("Top border"), RightBorderTiles = Borders("Right border"),
            BottomBorderTiles = Borders("Bottom border"), LeftBorderTiles = Borders("Left border"),
            TopRightCornerTile = new Tile { name = "Top right corner" }, BottomRightCornerTile = new Tile { name = "Bottom right corner" },
            BottomLeftCornerTile = new Tile { name = "Bottom left corner" }, TopLeftCornerTile = new Tile { name = "Top left corner" }
        };

        GameObject animatorObject = Make("Animator", null);
        gameAnimator = animatorObject.AddComponent<Animator>();
        // The gun flash starts inactive and is listed as a panel, so the Host shows it only while
        // the animation script has it switched on.
        GameObject gunFlash = Make("Gun flash", animatorObject.transform, false);
        panels.Add(gunFlash);
        // The particle system sits on its own child so the animation script has a separate
        // component for the gunshot effect.
        animationScript = Wire(animatorObject.AddComponent<AnimationScript>(), ("gameScript", game),
            ("gunshotParticles", Make("Gunshot particles", animatorObject.transform).AddComponent<ParticleSystem>()), ("gunFlash", gunFlash));

        // Both trails start inactive. The Host prints a trail's points as cells only while its
        // object is visible.
        LineRenderer playerLine = Make("Player trail", grid.transform, false).AddComponent<LineRenderer>();
        LineRenderer monsterLine = Make("Monster trail", grid.transform, false).AddComponent<LineRenderer>();
        trails.Add(playerLine);
        trails.Add(monsterLine);

        // The field names must match GameScript's fields exactly, or Wire throws. Arrays of one
        // give a single map style and a single obstacle tile.
        Wire(game, ("scaler", scaler), ("grid", grid.AddComponent<Grid>()), ("mazeTilemap", maze), ("obstacleTilemap", obstacles),
            ("mapStyles", new[] { tileset }), ("obstacleSprites", new[] { new Tile { name = "Puddle" } }), ("animator", gameAnimator),
            ("entranceIcon", Icon("Entrance", grid.transform, Art("Entrance"))), ("playerIcon", Icon("Player", grid.transform, Art("Player"))),
            ("monsterIcon", Icon("Monster", grid.transform, Art("Monster"))), ("cageIcon", Icon("Cage", grid.transform, Art("Cage"))),
            ("cageImage", Art("Cage")), ("cageBrokenImage", Art("Broken cage")),
            ("victoryIcon", Icon("Treasure", grid.transform, Art("Treasure"))),
            ("playerLine", playerLine), ("monsterLine", monsterLine));
    }

    private static Tile[] Borders(string name)
    {
        // Each side gets three tiles numbered from 1, for example "Top border 1" to "Top border
        // 3".
        return Enumerable.Range(1, 3).Select(i => new Tile { name = name + " " + i }).ToArray();
    }

    private void BuildHud()
    {
        hud = Make("HUD", null);
        Transform t = hud.transform;

        // The objective panel is active from the start, but as an animated panel it is hidden by
        // the Host until its Animator sets "open".
        GameObject objective = Make("Objective panel", t);
        animatedPanels.Add(objective);
        var objectivePanel = Wire(objective.AddComponent<ObjectivePanelScript>(), ("text", MakeText("Objective", objective.transform)),
            ("animator", objective.AddComponent<Animator>()));

        GameObject help = Make("Help panel", t, false);
        animatedPanels.Add(help);
        // Builds one text per HelpTexts entry, indices 0 to 2. HelpTexts is a static field, so it
        // is set before any instance constructor runs, even though it is declared further down.
        var helpPanels = Enumerable.Range(0, 3).Select(i => MakeText("Help " + i, help.transform, HelpTexts[i]).gameObject).ToList();
        MakeButton("Close help", help.transform, game.HideHelpPanel);
        var helpPanel = Wire(help.AddComponent<HelpPanelScript>(), ("helpPanels", helpPanels), ("animator", help.AddComponent<Animator>()));

        // The bottom panel starts inactive, while its movement and special sub-panels start
        // active. They appear once the bottom panel is enabled, and the shooting panel stays off
        // until switched.
        GameObject bottom = Panel("Bottom panel", t);
        GameObject movement = Panel("Movement panel", bottom.transform, true);
        GameObject buttons = Make("Movement buttons", movement.transform);
        MakeButton("Up", buttons.transform, game.MoveUp);
        MakeButton("Down", buttons.transform, game.MoveDown);
        MakeButton("Left", buttons.transform, game.MoveLeft);
        MakeButton("Right", buttons.transform, game.MoveRight);
        MakeButton("Wait", movement.transform, game.MoveWait);
        // The trapped notice starts active inside the movement panel, so its visibility follows
        // that panel and any later toggling by the game.
        GameObject trapped = MakeText("Trapped text", movement.transform, "You are trapped: you can only wait or shoot").gameObject;
        GameObject special = Panel("Special panel", bottom.transform, true);
        MakeButton("Gun", special.transform, game.ToggleControls);
        GameObject shooting = Panel("Shooting panel", bottom.transform);
        MakeButton("Shoot up", shooting.transform, game.ShootUp);
        MakeButton("Shoot down", shooting.transform, game.ShootDown);
        MakeButton("Shoot left", shooting.transform, game.ShootLeft);
        MakeButton("Shoot right", shooting.transform, game.ShootRight);
        MakeButton("Put the gun away", shooting.transform, game.ToggleControls);
        MakeButton("Pause", bottom.transform, game.TogglePauseMenu);
        MakeButton("Help", bottom.transform, game.HelpButton);
        MakeButton("Skip", bottom.transform, game.SkipAnimation);
        // The monster log icon takes a plain Image sprite, so Host.Label reports it by its sprite
        // name, "Monster".
        GameObject monsterLogIcon = Make("Monster log icon", bottom.transform);
        monsterLogIcon.AddComponent<Image>().sprite = Art("Monster");

        GameObject log = Make("Movement log", bottom.transform);
        // logContent is kept so the Host can tell real log entries, which are children of this
        // content, from the log item template.
        logContent = (RectTransform)Make("Content", log.transform).transform;
        ScrollRect scroll = log.AddComponent<ScrollRect>();
        scroll.content = logContent;
        // The log item template is parented under the inactive prefab root. Its icon's local y
        // position is what Host.LogEntry reads to tell a player step from a monster step.
        GameObject logItem = Make("Log item", prefabs.transform);
        logItem.AddComponent<Image>();
        GameObject logIcon = Make("Icon", logItem.transform);
        logIcon.AddComponent<Image>().sprite = Art("Blank");
        Wire(logItem.AddComponent<LogItemScript>(), ("imageObject", logIcon));
        // The monster's move sprites reuse the names "Up", "Right", "Down" and "Left", so in the
        // Host's log the mover is told apart by the icon's position, not by the sprite name.
        logger = Wire(log.AddComponent<MovementLoggerScript>(), ("LogItemPrefab", logItem), ("log", scroll),
            ("sprMoveUp", Art("Up")), ("sprMoveRight", Art("Right")), ("sprMoveDown", Art("Down")), ("sprMoveLeft", Art("Left")),
            ("sprWallMoveUp", Art("Bump up")), ("sprWallMoveRight", Art("Bump right")), ("sprWallMoveDown", Art("Bump down")),
            ("sprWallMoveLeft", Art("Bump left")), ("sprMonsterMoveUp", Art("Up")), ("sprMonsterMoveRight", Art("Right")),
            ("sprMonsterMoveDown", Art("Down")), ("sprMonsterMoveLeft", Art("Left")), ("sprMonsterPuddle", Art("Puddle")),
            ("sprMonsterBrick", Art("Brick")), ("sprWait", Art("Wait")), ("sprThunder", Art("Thunder")));

        GameObject victory = Panel("Victory panel", t);
        GameObject noTrophy = Make("No treasure", victory.transform);
        MakeText("Level cleared", noTrophy.transform, "Level cleared");
        GameObject puzzleTrophy = Make("Puzzle treasure", victory.transform);
        GameObject campaignTrophy = Make("Campaign treasure", victory.transform);
        // Both trophy images are added to pictures so the Host reports the sprite currently shown
        // in each.
        Image puzzleImage = puzzleTrophy.AddComponent<Image>();
        Image campaignImage = campaignTrophy.AddComponent<Image>();
        pictures.Add(puzzleImage);
        pictures.Add(campaignImage);
        // Arts gives sprites "Campaign trophy 0" to "Campaign trophy 4" and "Puzzle trophy 0" to
        // "Puzzle trophy 35"; the victory panel picks among these arrays.
        var victoryPanel = Wire(victory.AddComponent<VictoryPanelScript>(), ("noTrophyDisplay", noTrophy),
            ("puzzleTrophyDisplay", puzzleTrophy), ("campaignTrophyDisplay", campaignTrophy), ("puzzleImage", puzzleImage),
            ("campaignImage", campaignImage), ("campaignTrophySprites", Arts("Campaign trophy ", 5)),
            ("puzzleTrophySprites", Arts("Puzzle trophy ", 36)));
        // The victory and game-over panels both have "Retry" and "Menu". If both are visible at
        // once, the Host's "#2" suffix selects the second one.
        MakeButton("Retry", victory.transform, game.StartMatch);
        MakeButton("Menu", victory.transform, game.ReturnToLastMenu);

        GameObject gameOver = Panel("Game over panel", t);
        MakeText("Game over", gameOver.transform, "Game over");
        MakeButton("Retry", gameOver.transform, game.StartMatch);
        MakeButton("Menu", gameOver.transform, game.ReturnToLastMenu);

        GameObject pause = Panel("Pause menu", t);
        MakeButton("Resume", pause.transform, game.TogglePauseMenu);
        MakeButton("Main menu", pause.transform, game.BackToMenu);
        MakeButton("Leave level", pause.transform, game.ReturnToLastMenu);

        // The loading screen is a separate, inactive root. The Host still reads its Animator's
        // "loading" bool to report a fade, whether or not the object is active.
        loadingScreen = Make("Loading screen", null, false);
        // The lightning effect is a plain panel under the HUD. Its visibility is what the Host
        // reports when thunder strikes.
        Wire(game, ("objectivePanel", objectivePanel), ("movementLogger", logger), ("victoryPanel", victoryPanel),
            ("gameOverPanel", gameOver), ("pauseMenu", pause), ("movementPanel", movement), ("bottomPanel", bottom),
            ("specialPanel", special), ("shootingPanel", shooting), ("movementButtons", buttons), ("trappedText", trapped),
            ("monsterLogIcon", monsterLogIcon), ("lightningVFX", Panel("Lightning", t)),
            ("loadingScreen", loadingScreen.AddComponent<Animator>()), ("helpPanel", helpPanel));
    }

    private static readonly string[] HelpTexts =
    {
        "Use the arrows to walk the dark maze to the treasure.",
        "The monster follows you: the strip below shows where it steps.",
        "Trapped? Wait for the monster, then take out the gun and shoot down a corridor."
    };

    private void BuildMenus()
    {
        Transform t = Make("Menus", null).transform;

        // The background starts active. The Host uses its active state to decide whether menus
        // cover the HUD and whether to draw the maze.
        background = Panel("Background", t, true);
        var images = Enumerable.Range(1, 3).Select(i => Make("Background " + i, background.transform).AddComponent<Image>()).ToArray();
        // Component.name is the object's name, so each background image gets a sprite named like
        // its object, for example "Background 2".
        foreach (Image image in images) image.sprite = Art(image.name);
        Wire(background.AddComponent<BackgroundScript>(), ("speed", 20f), ("time", 6f), ("images", images));
        foreach (string side in new[] { "Torch left", "Torch right" })
        {
            GameObject torch = Make(side, background.transform);
            // Each torch flicks through "Flame 0" to "Flame 2". The Host lists the torch's current
            // sprite on its "Background" line.
            Wire(torch.AddComponent<Flicker>(), ("renderer", torch.AddComponent<SpriteRenderer>()), ("fps", 8f), ("frames", Arts("Flame ", 3)));
        }

        // The main menu is the only menu that starts active. Every other menu is enabled by game's
        // navigation methods.
        GameObject main = Menu("Main menu", t, true);
        MakeButton("Play", main.transform, game.GotoPlayMenu);
        MakeButton("Treasures", main.transform, game.GotoTreasuresMenu);
        MakeButton("Options", main.transform, game.GotoOptionsMenu);

        GameObject play = Menu("Play menu", t);
        MakeButton("Campaign", play.transform, game.GotoLevelSelectMenu);
        MakeButton("Puzzle", play.transform, game.GotoPuzzleMenu);
        MakeButton("Back", play.transform, game.GotoMainMenu);

        GameObject levelSelect = BuildLevelSelect(t);
        GameObject puzzle = BuildPuzzleMenu(t);

        GameObject options = Menu("Options menu", t);
        Toggle sound = MakeToggle("Sound", options.transform, game.OnSoundToggle);
        // Turning the toggle on without notifying makes sound start on without calling
        // game.OnSoundToggle during construction.
        sound.SetIsOnWithoutNotify(true);
        Toggle fast = MakeToggle("Fast animations", options.transform, game.OnFastAnimationsToggle);
        MakeButton("Reset progress", options.transform, game.ResetProgress);
        MakeButton("Cheat", options.transform, game.CheatProgress);
        MakeButton("Back", options.transform, game.GotoMainMenu);

        GameObject treasures = Menu("Treasure menu", t);
        // shelves is the container the treasure menu fills from its templates. The Host prints
        // each shelf's trophies in brackets.
        shelves = Make("Shelves", treasures.transform).transform;
        Image display = Make("Display", treasures.transform).AddComponent<Image>();
        pictures.Add(display);
        GameObject shelf = Make("Shelf", prefabs.transform);
        GameObject trophy = Make("Trophy", prefabs.transform);
        Image trophyImage = trophy.AddComponent<Image>();
        trophy.AddComponent<Button>();
        // The trophy template's text is named "Count". The Host leaves it out of the "Texts" line
        // and prints it beside the trophy on the "Shelves" line instead.
        Wire(trophy.AddComponent<TrophyScript>(), ("campaignTrophySprites", Arts("Campaign trophy ", 5)),
            ("puzzleTrophySprites", Arts("Puzzle trophy ", 36)), ("image", trophyImage), ("countText", MakeText("Count", trophy.transform)));
        // The field names, including the singular "campaignTrophySprite", must be the ones
        // TreasureMenuScript declares, because Wire looks them up exactly.
        Wire(treasures.AddComponent<TreasureMenuScript>(), ("shelfPrefab", shelf), ("trophyPrefab", trophy), ("container", shelves),
            ("displayImage", display), ("displayText", MakeText("Treasure name", treasures.transform)),
            ("campaignTrophySprite", Arts("Campaign trophy ", 5)), ("puzzleTrophySprites", Arts("Puzzle trophy ", 36)),
            ("noTreasureYet", MakeText("No treasure yet", treasures.transform, "No treasure yet").gameObject));
        MakeButton("Back", treasures.transform, game.GotoMainMenu);

        GameObject crown = Panel("Crown panel", t);
        MakeText("Crown", crown.transform, "The crown of the cursed king is yours");

        Wire(game, ("menuPanel", main), ("playPanel", play), ("levelSelectPanel", levelSelect), ("puzzlePanel", puzzle),
            ("optionsPanel", options), ("treasuresPanel", treasures), ("crownPanel", crown), ("backgroundPanel", background),
            ("fastAnimationsToggle", fast));
    }

    /// <summary>
    /// Menus are panels that also carry an Animator and a ShowOnEnable component.
    /// </summary>
    private GameObject Menu(string name, Transform parent, bool active = false)
    {
        GameObject menu = Panel(name, parent, active);
        menu.AddComponent<Animator>();
        menu.AddComponent<ShowOnEnable>();
        return menu;
    }

    private static Toggle MakeToggle(string label, Transform parent, Action<bool> onValueChanged)
    {
        GameObject go = Make(label, parent);
        Toggle toggle = go.AddComponent<Toggle>();
        MakeText("Label", go.transform, label);
        // The listener receives the new isOn value, which is what the Host's "toggle" command
        // sets.
        toggle.onValueChanged.AddListener(onValueChanged);
        return toggle;
    }

    /// <summary>
    /// Level n has levelName "Campaign/n"; levels 1 and 2 stand in temple 0, level n of 3 or more in
    /// temple n - 2; level 1 gives no trophy, level n of 2 or more gives trophy n - 2.
    /// </summary>
    private GameObject BuildLevelSelect(Transform parent)
    {
        GameObject levelSelect = Menu("Level select", parent);
        GameObject selector = Make("Temples", levelSelect.transform);
        templePages = (RectTransform)Make("Pages", selector.transform).transform;
        // Five pages, indices 0 to 4, cover every temple the loop below can produce.
        var pages = Enumerable.Range(0, 5).Select(i => Make("Temple " + i, templePages)).ToArray();
        for (int n = 1; n <= 6; n++)
        {
            // Worked cases: level 2 goes to page 0 with trophy 0, level 4 to page 2 with trophy 2,
            // and level 6 to page 4, the last page. Level 1 gets trophy -1.
            int temple = n < 3 ? 0 : n - 2;
            Button button = MakeButton("Level " + n, pages[temple].transform);
            // GetComponentInChildren with true finds the "Label" text that MakeButton created,
            // even if the button is inactive.
            var script = Wire(button.gameObject.AddComponent<LevelButtonScript>(), ("text", button.GetComponentInChildren<Text>(true)),
                ("animator", button.gameObject.AddComponent<Animator>()), ("temple", temple), ("trophy", n - 2));
            script.levelName = "Campaign/" + n;
            script.levelNumber = n;
            // The listener is added after the script is created, which is why MakeButton was
            // called here without a callback.
            button.onClick.AddListener(script.LoadLevel);
        }
        // templeCount must equal the number of pages built above. The Host infers the current page
        // from the pages' x offset.
        var templeSelector = selector.AddComponent<TempleSelector>();
        templeSelector.templeCount = 5;
        templeSelector.mapScroller = templePages;
        templeSelector.animationTime = 0.2f;
        // The Previous and Next buttons are made after the selector exists so their callbacks bind
        // to this instance.
        templeSelector.previousButton = MakeButton("Previous", selector.transform, templeSelector.Previous).gameObject;
        templeSelector.nextButton = MakeButton("Next", selector.transform, templeSelector.Next).gameObject;
        // The inner Wire returns the new LevelSelectionScript, and the outer call stores it in
        // game's levelSelection field.
        Wire(game, ("levelSelection", Wire(levelSelect.AddComponent<LevelSelectionScript>(), ("gameScript", game))));
        MakeButton("Back", levelSelect.transform, game.GotoPlayMenu);
        return levelSelect;
    }

    private GameObject BuildPuzzleMenu(Transform parent)
    {
        GameObject puzzle = Menu("Puzzle menu", parent);
        PuzzleMenuScript puzzleMenu = puzzle.AddComponent<PuzzleMenuScript>();
        GameObject chooser = Panel("Map previewer", puzzle.transform);
        // Only the first size button, "Chosen", gets a listener here; it opens the map previewer.
        // The other buttons are handed to PuzzleMenuScript through the arrays below.
        Button[] sizes = new[] { "Chosen", "Small", "Medium", "Large" }.Select(s => MakeButton(s, puzzle.transform)).ToArray();
        sizes[0].onClick.AddListener(() => chooser.SetActive(true));
        Button[] hints = new[] { "Arrows", "Puddles", "Mixed" }.Select(s => MakeButton(s, puzzle.transform)).ToArray();
        Button[] thunders = new[] { "No thunder", "Thunder", "Thunderstorm" }.Select(s => MakeButton(s, puzzle.transform)).ToArray();
        // The selected and deselected colours are passed in. Host.ButtonLabel recognises the
        // selected colour to mark the chosen option.
        Wire(puzzleMenu, ("gameScript", game), ("selectedButton", Selected), ("deselectedButton", Color.white),
            ("sizeButtons", sizes), ("hintButtons", hints), ("thunderButtons", thunders));
        MakeButton("Start", puzzle.transform, puzzleMenu.StartPuzzle);
        MakeButton("Back", puzzle.transform, game.GotoPlayMenu);

        // The preview grid is fixed at 500 by 500 units. Host.Preview reads the tiles back as a
        // square grid of this layout's children.
        GameObject layout = Make("Preview", chooser.transform);
        ((RectTransform)layout.transform).sizeDelta = new Vector2(500f, 500f);
        GameObject mapButton = MakeButton("Map button", prefabs.transform).gameObject;
        GameObject tile = Make("Preview tile", prefabs.transform);
        tile.AddComponent<Image>();
        // The maze preview sprites are named 0 to F, like the maze tiles, so a preview prints the
        // same characters as the tilemap.
        previewer = Wire(chooser.AddComponent<MapPreviewer>(), ("gameScript", game), ("puzzleMenu", puzzleMenu),
            ("mazeSprites", Enumerable.Range(0, 16).Select(i => Art(i.ToString("X"))).ToArray()),
            ("layout", layout.AddComponent<GridLayoutGroup>()), ("mapButtonPrefab", mapButton),
            ("mapButtonContainer", (RectTransform)Make("Maps", chooser.transform).transform), ("mapPreviewTilePrefab", tile),
            ("mapNameDisplay", MakeText("Map name", chooser.transform)));
        // Cancel first lets the puzzle menu undo its choice and then hides the previewer. Done
        // only hides it.
        MakeButton("Cancel", chooser.transform, () =>
        {
            puzzleMenu.Cancel();
            chooser.SetActive(false);
        });
        MakeButton("Done", chooser.transform, () => chooser.SetActive(false));
        return puzzle;
    }

    private void BuildEditor()
    {
        GameObject go = Make("Editor", null);
        editor = go.AddComponent<MapEditorScript>();
        // The three markers are icons, so they start inactive and the Host prints them with their
        // cells once shown.
        var markers = new[] { "Player marker", "Monster marker", "Treasure marker" }.Select(n => Icon(n, go.transform, Art(n)).transform).ToArray();
        Dropdown hint = Make("Hint", go.transform).AddComponent<Dropdown>();
        // The dropdown passes its selected index to the editor; the Host's "pick" command sets
        // that index.
        hint.onValueChanged.AddListener(editor.OnSelectMonsterHintType);
        GameObject mapButton = MakeButton("Map button", prefabs.transform).gameObject;
        // The editor also receives the game, which BuildWorld has already created.
        Wire(editor, ("game", game), ("mapButtonPrefab", mapButton), ("mapButtonContainer", (RectTransform)Make("Maps", go.transform).transform),
            ("playerMarker", markers[0]), ("monsterMarker", markers[1]), ("treasureMarker", markers[2]),
            ("sizeInput", Input("Size", go.transform, editor.SetMapSize)), ("nameInput", Input("Name", go.transform, editor.SetMapName)),
            ("objectiveInput", Input("Objective", go.transform, editor.SetMapObjective)), ("monsterHintTypeDropdown", hint),
            ("minThunderInput", Input("MinThunder", go.transform, editor.SetMinThunder)),
            ("maxThunderInput", Input("MaxThunder", go.transform, editor.SetMaxThunder)),
            ("minDistanceInput", Input("MinDistance", go.transform, editor.SetMinDistance)),
            ("hasThunderToggle", MakeToggle("Thunder", go.transform, editor.OnToggleThunder)),
            ("playerVisibleToggle", MakeToggle("Player visible", go.transform, editor.OnTogglePlayerVisible)),
            ("hasGunToggle", MakeToggle("Gun", go.transform, editor.OnTogglePlayerHasGun)),
            ("playerRandomPosToggle", MakeToggle("Player random", go.transform, editor.OnTogglePlayerRandomPos)),
            ("monsterPresentToggle", MakeToggle("Monster", go.transform, editor.OnToggleMonsterPresent)),
            ("monsterVisibleToggle", MakeToggle("Monster visible", go.transform, editor.OnToggleMonsterVisible)),
            ("monsterRandomPosToggle", MakeToggle("Monster random", go.transform, editor.OnToggleRandomMonsterPos)),
            ("treasurePresentToggle", MakeToggle("Treasure", go.transform, editor.OnToggleTreasurePresent)),
            ("canMoveToggle", MakeToggle("Can move", go.transform, editor.OnToggleCanMove)));
        MakeButton("Draw maze", go.transform, editor.OnDrawMaze);
        MakeButton("Puddles", go.transform, editor.OnPlacePuddles);
        MakeButton("Player", go.transform, editor.OnSetPlayerPosition);
        MakeButton("Monster", go.transform, editor.OnSetMonsterPosition);
        MakeButton("Treasure", go.transform, editor.OnSetTreasurePosition);
        MakeButton("Save", go.transform, editor.SaveMap);
    }

    /// <summary>
    /// This is a GameScene helper, not UnityEngine.Input. Its label becomes the object's name,
    /// which the Host's "type" command matches.
    /// </summary>
    private static InputField Input(string label, Transform parent, Action<string> onEndEdit)
    {
        InputField input = Make(label, parent).AddComponent<InputField>();
        // The Host's "type" command calls onEndEdit itself after setting the text, so the editor's
        // setters run.
        input.onEndEdit.AddListener(onEndEdit);
        return input;
    }
}
