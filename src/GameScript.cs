/*
 * Runs a turn-based maze game in Unity where the player moves or shoots on a square grid while a
 * monster takes a turn after each player action. A level begins with StartLevel or StartPuzzle:
 * LoadMap reads a text map from Resources into the shared mapData and draws it on the tilemaps,
 * then StartMatch places player and monster and resets icons, trails and the log. Move and Shoot
 * take input, MonstersTurn runs on a short Invoke delay, and the readyToMove and cutscene flags
 * keep these steps in order. Outcomes call BeatLevel, which records progress in PlayerPrefs; the
 * Goto methods switch menus.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

public class GameScript : MonoBehaviour
{
    /// <summary>
    /// Every tile drawn by InitializeMap, SetMapBorders and LoadMap comes from the mapStyles entry
    /// selected by currentTilesetID.
    /// </summary>
    public TilesetSO CurrentTileset
    {
        get => mapStyles[currentTilesetID];
    }

    /// <summary>
    /// Remembered by GotoMenu so ReturnToLastMenu can reopen the same menu after a match.
    /// </summary>
    private EMenu lastMenu;
    /// <summary>
    /// Highest unlocked level, loaded from and saved to the "UnlockedLevels" key; BeatLevel only
    /// ever raises it.
    /// </summary>
    private int lastBeatLevel;
    /// <summary>
    /// Campaign level number of the current match; StartPuzzle sets 0, so puzzles never unlock
    /// levels in BeatLevel.
    /// </summary>
    private int currentLevel;

    [Header("References")]
    public Transform scaler;
    public Grid grid;
    public Tilemap mazeTilemap;
    public Tilemap obstacleTilemap;
    public TilesetSO[] mapStyles;
    public Tile[] obstacleSprites;
    private int currentTilesetID;
    [SerializeField] private Animator animator; 
    [SerializeField] private ObjectivePanelScript objectivePanel;
    [SerializeField] private MovementLoggerScript movementLogger;
    [SerializeField] private LevelSelectionScript levelSelection;

    [Header("Menus")]
    [SerializeField] private GameObject menuPanel;
    [SerializeField] private GameObject playPanel;
    [SerializeField] private GameObject levelSelectPanel;
    [SerializeField] private GameObject puzzlePanel;
    [SerializeField] private GameObject optionsPanel;
    [SerializeField] private GameObject treasuresPanel;
    [SerializeField] private GameObject crownPanel;

    [Header("Menu Panels")]
    [SerializeField] private GameObject backgroundPanel;
    [SerializeField] private VictoryPanelScript victoryPanel;
    [SerializeField] private GameObject gameOverPanel;
    [SerializeField] private GameObject pauseMenu;

    [Header("Game Panels")]
    [SerializeField] private GameObject movementPanel;
    [SerializeField] private GameObject bottomPanel;
    [SerializeField] private GameObject specialPanel;
    [SerializeField] private GameObject shootingPanel;
    [SerializeField] private GameObject movementButtons;
    [SerializeField] private GameObject trappedText;

    [Header("Icons")]
    [SerializeField] private GameObject entranceIcon;
    [SerializeField] private GameObject playerIcon;

    [SerializeField] private GameObject monsterIcon;
    [SerializeField] private GameObject monsterLogIcon;

    [SerializeField] private GameObject cageIcon;
    [SerializeField] private Sprite cageImage;
    [SerializeField] private Sprite cageBrokenImage;

    [SerializeField] private GameObject victoryIcon;

    [Header("Lines")]
    [SerializeField] private LineRenderer playerLine;
    [SerializeField] private LineRenderer monsterLine;

    [Header("Options")]
    [SerializeField] private Toggle fastAnimationsToggle;

    [Header("Effects")]
    [SerializeField] private GameObject lightningVFX;
    [SerializeField] private Animator loadingScreen;

    [SerializeField] private HelpPanelScript helpPanel;

    /// <summary>
    /// Together with trophyID, decides which PlayerPrefs key BeatLevel writes and whether Victory
    /// shows the crown ending.
    /// </summary>
    private ETrophy playingForTrophy;
    private int trophyID;

    private Camera cam;
    private Vector3 initialCameraPosition;
    public MapData mapData = new MapData();

    public Monster monster;
    public Player player;

    private bool shooting;
    private bool helpPanelAlreadyShown = false;

    /// <summary>
    /// False from the moment the player acts until MonstersTurn finishes without catching the
    /// player; Move and Shoot use it to detect a monster turn that is still pending.
    /// </summary>
    private bool readyToMove = true;
    /// <summary>
    /// Set when a match ends (treasure, death, shot); Move and Shoot return at once while it is
    /// true, and StartMatch clears it.
    /// </summary>
    private bool cutscene;

    private bool sound;
    private bool fastAnimations;

    /// <summary>
    /// Countdown in monster turns to the next thunder, which replaces that turn's hint.
    /// </summary>
    private int nextThunder;
    /// <summary>
    /// Help panel index named by a map's "helpPanel" command; -1 means the map has none.
    /// </summary>
    private int showHelpPanel = -1;

    private void Start()
    {
        // GetInt returns 0 for a missing key, so this runs only on the first launch and turns
        // sound on by default.
        if(PlayerPrefs.GetInt("FirstTimeSetup") == 0)
        {
            FirstTimeSetup();
        }

        if (loadingScreen != null) loadingScreen.gameObject.SetActive(true);

        monster = new Monster(mapData);
        player = new Player(mapData);

        sound = PlayerPrefs.GetInt("Sound") == 1;
        if (AudioManager.Instance != null) AudioManager.Instance.hasSound = sound;

        fastAnimations = PlayerPrefs.GetInt("FastAnimations") == 1;
        if (fastAnimationsToggle != null) fastAnimationsToggle.SetIsOnWithoutNotify(fastAnimations);

        lastBeatLevel = PlayerPrefs.GetInt("UnlockedLevels");
        if(levelSelectPanel != null)
        {
            // The level selection panel is switched on only for the length of the SetLastBeatLevel
            // call, then hidden again. BeatLevel, ResetProgress and CheatProgress follow the same
            // pattern.
            levelSelectPanel.SetActive(true);
            levelSelection.SetLastBeatLevel(lastBeatLevel);
            levelSelectPanel.SetActive(false);
        }
        cam = Camera.main;
        initialCameraPosition = cam.transform.position;

        objectivePanel.gameObject.SetActive(true);
        helpPanel.gameObject.SetActive(true);
        bottomPanel.SetActive(true);
    }

    void Update()
    {
        // Pressing P counts the level as won and plays the treasure animation, without checking
        // game state.
        if (Input.GetKeyDown(KeyCode.P))
        {
            BeatLevel();
            animator.SetTrigger("Treasure");
        }

        // Each direction key shoots when the shooting controls are active and moves otherwise.
        // Arrow keys and WASD do the same thing.
        if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D))
        {
            if (shooting) ShootRight();
            else MoveRight();
        }

        if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A))
        {
            if (shooting) ShootLeft();
            else MoveLeft();
        }

        if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.W))
        {
            if (shooting) ShootUp();
            else MoveUp();
        }

        if (Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.S))
        {
            if (shooting) ShootDown();
            else MoveDown();
        }

        // Space or F switches between movement and shooting controls.
        if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.F))
        {
            ToggleControls();
        }
    }

    private void InitializeMap()
    {
        // Clears the previous map's data and both tilemaps, then fills every cell with
        // MazeTiles[0], the tile for a cell with no connections. LoadMap overwrites cells as it
        // reads them.
        mapData.ResetData();
        obstacleTilemap.ClearAllTiles();

        mazeTilemap.ClearAllTiles();
        for (int x = 0; x < mapData.size; x++)
        {
            for (int y = 0; y < mapData.size; y++)
            {
                // Cells are centred on the tilemap origin. For size 5, size/2 is 2, so x and y run
                // from -2 to 2; for size 4 they run from -2 to 1.
                mazeTilemap.SetTile(new Vector3Int(x - mapData.size / 2, y - mapData.size / 2, 0), CurrentTileset.MazeTiles[0]);
            }
        }
        SetMapBorders();
    }

    private void SetMapBorders()
    {
        // A tileset with no bottom border tiles skips the whole frame, corners included.
        if (CurrentTileset.BottomBorderTiles.Length == 0)
        {
            return;
        }
        // big is 1 for odd sizes, where the grid reaches one cell further on the positive side.
        // Size 4: the bottom row sits at y -3, the top at y 2, and the loop covers x -3..1; the
        // corner tiles set afterwards fill x 2 and override any overlap.
        int big = mapData.size % 2;
        for (int i = -1; i < (mapData.size + big); i++)
        {
            // Random.Range with ints excludes the upper bound, so each border picks randomly among
            // the first three entries of its array, which must hold at least three tiles.
            mazeTilemap.SetTile(new Vector3Int(i - mapData.size / 2, -mapData.size / 2 - 1, 0), CurrentTileset.BottomBorderTiles[Random.Range(0, 3)]);
            mazeTilemap.SetTile(new Vector3Int(i - mapData.size / 2, mapData.size / 2 + big, 0), CurrentTileset.TopBorderTiles[Random.Range(0, 3)]);
        }
        for (int i = -1; i < (mapData.size + big); i++)
        {
            mazeTilemap.SetTile(new Vector3Int(-mapData.size / 2 - 1, i - mapData.size / 2, 0), CurrentTileset.LeftBorderTiles[Random.Range(0, 3)]);
            mazeTilemap.SetTile(new Vector3Int(mapData.size / 2 + big, i - mapData.size / 2, 0), CurrentTileset.RightBorderTiles[Random.Range(0, 3)]);
        }

        mazeTilemap.SetTile(new Vector3Int(-mapData.size / 2 - 1, mapData.size / 2 + big, 0), CurrentTileset.TopLeftCornerTile);
        mazeTilemap.SetTile(new Vector3Int(mapData.size / 2 + big, mapData.size / 2 + big, 0), CurrentTileset.TopRightCornerTile);
        mazeTilemap.SetTile(new Vector3Int(-mapData.size / 2 - 1, -mapData.size / 2 - 1, 0), CurrentTileset.BottomLeftCornerTile);
        mazeTilemap.SetTile(new Vector3Int(mapData.size / 2 + big, -mapData.size / 2 - 1, 0), CurrentTileset.BottomRightCornerTile);
    }

    public void ResizeMap(int newSize)
    {
        mapData.size = newSize;

        // The scaler shrinks in inverse proportion to the grid size so larger grids fit the same
        // area. Size 8 gives about 0.359, size 4 about 0.717.
        float cameraResize = 2.8687499f / newSize;
        scaler.localScale = Vector3.one * cameraResize;

        // Odd grids are shifted left by 1.5/size. Size 5 gives -0.3, which matches the extra
        // column their cell range has on the positive side.
        float alignment = newSize % 2 == 0 ? 0f : -1.5f / newSize;
        scaler.localPosition = new Vector3(alignment, 1.2f, 0f);

        // Runs after size is stored, because InitializeMap and the border code read mapData.size.
        InitializeMap();
    }    

    public void SetTrophy(ETrophy type, int id = 0)
    {
        playingForTrophy = type;
        trophyID = id;
    }

    public void SetVisibility()
    {
        // If any referenced object is unassigned, the exception skips every step after the failing
        // one, and only a warning is logged.
        try
        {
            // Resets the per-match icons: the entrance and monster stay hidden until play reveals
            // them, and the cage shows its intact sprite again.
            entranceIcon.SetActive(false);
            playerIcon.SetActive(mapData.playerVisible);
            playerIcon.GetComponent<SpriteRenderer>().color = Color.white;

            cageIcon.GetComponent<SpriteRenderer>().sprite = cageImage;
            cageIcon.SetActive(mapData.hasMonster && mapData.monsterVisible);

            monsterIcon.SetActive(false);
            monsterLogIcon.SetActive(false);
            monsterIcon.GetComponent<SpriteRenderer>().color = Color.white;

            SetSpecialButtons(mapData.hasGun);

            victoryIcon.SetActive(mapData.hasTreasure);

            monsterLine.gameObject.SetActive(false);
            playerLine.gameObject.SetActive(false);
        }
        catch
        {
            Debug.LogWarning("Something is not set for SetVisibility");
        }
    }

    public void StartPuzzle(string level, int size, int hint, int thunder)
    {
        // currentLevel 0 means a puzzle win never unlocks campaign levels in BeatLevel.
        currentLevel = 0;
        helpPanelAlreadyShown = false;

        // LoadMap applies the file's own settings. The assignments below then override them, so
        // the file's commands cannot change a puzzle's visibility, gun, treasure or thunder.
        LoadMap(level, 0);

        // If size is 0..3 and hint and thunder are 0..2, each combination maps to its own id from
        // 0 to 35, the range ResetProgress clears. Example: size 2, hint 1, thunder 2 gives 2 + 4
        // + 24 = 30.
        SetTrophy(ETrophy.Puzzle, size + hint * 4 + thunder * 12);

        string[] stringSplit = level.Split('/');
        // The last segment of the resource path becomes the maze name in the objective text.
        string mapName = stringSplit[stringSplit.Length - 1];

        mapData.objective = "Maze: " + mapName;
        

        mapData.hasMonster = true;
        mapData.hasGun = true;

        mapData.monsterVisible = false;
        mapData.playerVisible = false;
        mapData.hasTreasure = false;

        switch (hint)
        {
            case 0:
                mapData.monsterHintType = EMonsterHintType.Direction;
                // Only the drawn obstacle tiles are removed; the obstacle values stay in
                // mapData.nodes.
                obstacleTilemap.ClearAllTiles();
                break;
            case 1:
                mapData.monsterHintType = EMonsterHintType.None;
                break;
            case 2:
                mapData.monsterHintType = EMonsterHintType.Mixed;
                break;
        }
        switch (thunder)
        {
            case 0:
                mapData.hasThunder = false;
                break;
            case 1:
                mapData.hasThunder = true;
                // Random.Range excludes the maximum, so delays are 5 or 6 turns here, and always 3
                // for the 3..4 setting below.
                mapData.minThunderDelay = 5;
                mapData.maxThunderDelay = 7;
                break;
            case 2:
                mapData.hasThunder = true;
                mapData.minThunderDelay = 3;
                mapData.maxThunderDelay = 4;
                break;
        }

        // StartMatch runs after all overrides so that its placement, ShowObjective and
        // SetVisibility use the puzzle settings.
        StartMatch();
        // Puzzles always allow movement, so the trapped notice is hidden.
        movementButtons?.SetActive(true);
        trappedText?.SetActive(false);

        menuPanel.SetActive(false);
        optionsPanel.SetActive(false);
        treasuresPanel.SetActive(false);
        levelSelectPanel.SetActive(false);
        puzzlePanel.SetActive(false);
    }    

    public void StartLevel(string level, int number, int temple, int trophy = -1)
    {
        currentLevel = number;
        helpPanelAlreadyShown = false;
        LoadMap(level, temple);

        if (trophy != -1)
        {
            // -1 means the level awards no trophy, and BeatLevel then writes no trophy key.
            SetTrophy(ETrophy.Campaign, trophy);
        } else
        {
            SetTrophy(ETrophy.None, 0);
        }

        StartMatch();

        

        // A map with the "cantMove" command hides the movement buttons and shows the trapped text
        // instead.
        movementButtons?.SetActive(mapData.canMove);
        trappedText?.SetActive(!mapData.canMove);

        menuPanel.SetActive(false);
        optionsPanel.SetActive(false);
        levelSelectPanel.SetActive(false);
        puzzlePanel.SetActive(false);
    }

    public void HideObjective()
    {
        objectivePanel.Hide();
    }
    /// <summary>
    /// When the current map has a help panel, it is reopened before the objective is shown.
    /// </summary>
    public void HelpButton()
    {
        if(showHelpPanel != -1)
        {
            ShowHelpPanel();
        } 
        ShowObjective();
    }

    public void ShowObjective()
    {
        // Cancelling first means repeated calls restart the 2.5 second hide timer instead of
        // piling up hides.
        CancelInvoke("HideObjective");

        objectivePanel.SetObjective(mapData.objective);

        // The objective is shown only for maps loaded with temple 0; other temples hide the panel.
        if (mapData.temple == 0)
        {
            objectivePanel.Show();
            Invoke("HideObjective", 2.5f);

            objectivePanel.gameObject.SetActive(true);
        } else
        {
            objectivePanel.gameObject.SetActive(false);
        }
    }

    public void BackToMenu()
    {
        pauseMenu.SetActive(false);
        menuPanel.SetActive(true);
        victoryPanel.gameObject.SetActive(false);
    }

    public MapData LoadMap(string fileName, int temple = 0)
    {
        int x = 0;
        int y = 0;
        using (var sr = new StreamReader(new MemoryStream(Resources.Load<TextAsset>("Maps/" + fileName).bytes)))
        {
            string line = string.Empty;

            string objective = sr.ReadLine();
            int monsterHintType = int.Parse(sr.ReadLine());
            line = sr.ReadLine();


            // Resets and redraws the grid at the new size before the cell lines fill it.
            ResizeMap(int.Parse(line));

            while (x < mapData.size)
            {
                line = sr.ReadLine();
                if (line != null)
                {
                    // Characters alternate: the first of each pair is the connection value, the
                    // second the obstacle, and y advances after the obstacle.
                    bool isConnection = true;

                    foreach (char c in line)
                    {
                        if (isConnection)
                        {
                            // The connection nibble holds the open sides (Right 1, Up 2, Left 4,
                            // Down 8, as used by ShotHits) and also picks the maze tile. For
                            // example, "3" opens right and up and draws MazeTiles[3], so MazeTiles
                            // needs 16 entries.
                            int connection = int.Parse(c.ToString(), System.Globalization.NumberStyles.HexNumber);

                            mapData.nodes[x][y].connections = (byte)connection;

                            mazeTilemap.SetTile(new Vector3Int(x - mapData.size / 2, y - mapData.size / 2, 0), CurrentTileset.MazeTiles[connection]);
                        }
                        else
                        {
                            int obstacleType= int.Parse(c.ToString(), System.Globalization.NumberStyles.HexNumber);

                            mapData.nodes[x][y].obstacle = (byte)obstacleType;

                            // Obstacle 0 clears the cell; type n draws obstacleSprites[n - 1].
                            // MonstersTurn treats type 1 as a puddle.
                            if (obstacleType > 0) obstacleTilemap.SetTile(new Vector3Int(x - mapData.size / 2, y - mapData.size / 2, 0), obstacleSprites[obstacleType - 1]);
                            else obstacleTilemap.SetTile(new Vector3Int(x - mapData.size / 2, y - mapData.size / 2, 0), null);
                        }

                        isConnection = !isConnection;
                        if (isConnection) y++;
                    }

                    x++;
                    y = 0;
                }
            }

            // Reads the first command line after the grid, if there is one.
            line = sr.ReadLine();

            mapData.objective = objective;

            // Defaults for every map, which the commands below may change. Both actors start at
            // random positions unless given a start.
            mapData.playerVisible = false;
            mapData.monsterVisible = false;

            mapData.hasMonster = true;
            mapData.hasGun = true;

            mapData.playerRandomPos = true;
            mapData.monsterRandomPos = true;
            mapData.hasTreasure = false;
            mapData.hasThunder = false;
            mapData.canMove = true;

            mapData.monsterHintType = (EMonsterHintType)monsterHintType;
            mapData.minMonsterDistance = 0;

            mapData.temple = temple;

            // Clears any help panel scheduled by a previous map before this map's commands can
            // schedule a new one.
            showHelpPanel = -1;
            CancelInvoke("ShowHelpPanel");

            while (line != null)
            {
                string[] commands = line.Split(' ');
                switch (commands[0])
                {
                    case "playerVisible":
                        mapData.playerVisible = true;
                        break;
                    case "monsterVisible":
                        mapData.monsterVisible = true;
                        break;
                    case "noMonster":
                        // With no monster there is nothing to shoot, so the gun is removed too.
                        mapData.hasMonster = false;
                        mapData.hasGun = false;
                        break;
                    case "noGun":
                        mapData.hasGun = false;
                        break;
                    case "cantMove":
                        mapData.canMove = false;
                        break;
                    case "playerStart":
                        mapData.playerSpawn.x = int.Parse(commands[1]);
                        mapData.playerSpawn.y = int.Parse(commands[2]);
                        mapData.playerRandomPos = false;
                        break;
                    case "monsterStart":
                        mapData.monsterSpawn.x = int.Parse(commands[1]);
                        mapData.monsterSpawn.y = int.Parse(commands[2]);
                        mapData.monsterRandomPos = false;
                        break;
                    case "victoryPosition":
                        mapData.victorySpawn.x = int.Parse(commands[1]);
                        mapData.victorySpawn.y = int.Parse(commands[2]);
                        mapData.hasTreasure = true;
                        break;
                    case "thunder":
                        mapData.minThunderDelay = int.Parse(commands[1]);
                        mapData.maxThunderDelay = int.Parse(commands[2]);
                        mapData.hasThunder = true;
                        break;
                    case "minDistance":
                        mapData.minMonsterDistance = int.Parse(commands[1]);
                        break;
                    case "helpPanel":
                        showHelpPanel = int.Parse(commands[1]);
                        // The help panel is scheduled only once per level; helpPanelAlreadyShown
                        // is reset by StartLevel and StartPuzzle. The delay is longer on maps with
                        // a gun.
                        if (!helpPanelAlreadyShown)
                        {
                            if (mapData.hasGun) Invoke("ShowHelpPanel", 6.5f);
                            else Invoke("ShowHelpPanel", 4f);
                        }
                            break;
                }

                line = sr.ReadLine();
            }
            // Applies the loaded visibility flags to the icons before the caller's own changes.
            SetVisibility();
        }
        return mapData;
    }    

    public void ShowHelpPanel()
    {
        // Runs as a scheduled Invoke, from HelpButton and from SkipAnimation; it does nothing if
        // the map named no panel.
        if(showHelpPanel != -1 && helpPanel != null)
        {
            helpPanel.ShowPanel(showHelpPanel);
            helpPanelAlreadyShown = true;
        }
    }

    public void RandomizePositions(bool randomizePlayer, bool randomizeMonster)
    {
        // Candidate cells are those with at least one open side, so nobody spawns in a closed
        // cell.
        List<Node> availablePositions = new List<Node>();
        for (int x = 0; x < mapData.nodes.Length; x++)
        {
            for (int y = 0; y < mapData.nodes[x].Length; y++)
            {
                if (mapData.nodes[x][y].connections != 0) availablePositions.Add(mapData.nodes[x][y]);
            }
        }
        if (availablePositions.Count < 2) Debug.LogError("There are less than 2 good nodes");

        
        Vector2Int playerPos = mapData.playerSpawn;

        if (randomizePlayer)
        {
            // The player's cell is removed from the candidates so the monster cannot be placed on
            // it.
            int posIndex = Random.Range(0, availablePositions.Count);

            playerPos = availablePositions[posIndex].position;

            mapData.playerSpawn = playerPos;
            availablePositions.RemoveAt(posIndex);
        }
        
        if(randomizeMonster)
        {
            Vector2Int monsterPos = new Vector2Int(0, 0);

            // Default minimum path distance is 66% of the grid size, rounded. Size 8 gives
            // round(5.28) = 5; a map's "minDistance" command overrides it.
            int minMonsterDistance = Mathf.RoundToInt(mapData.size * 0.66f);
            if (mapData.minMonsterDistance != 0) minMonsterDistance = mapData.minMonsterDistance;

            // Candidates are drawn without replacement until one meets the minimum distance. The
            // farthest reachable one seen so far is kept as a fallback, so if none qualifies
            // before the list runs out, the monster gets the farthest reachable cell. If no
            // candidate was reachable, it gets (0, 0).
            int furthestDistance = 0;

            bool foundIt = false;
            while(!foundIt)
            {
                int monsterIndex = Random.Range(0, availablePositions.Count);
                Vector2Int possiblePos = availablePositions[monsterIndex].position;

                // Distance is the count of the list PathFind returns; candidates it returns null
                // for never count.
                List<Vector2Int> path = mapData.PathFind(playerPos, possiblePos, EDirection.None);
                if(path != null)
                {
                    int monsterDistance = path.Count;

                    if (monsterDistance > furthestDistance)
                    {
                        furthestDistance = monsterDistance;
                        monsterPos = possiblePos;
                    }

                    if (monsterDistance >= minMonsterDistance)
                    {
                        monsterPos = possiblePos;
                        foundIt = true;
                    }
                }
                availablePositions.RemoveAt(monsterIndex);

                if (availablePositions.Count == 0)
                {
                    break;
                }
            }

            mapData.monsterSpawn = monsterPos;
        }
    }

    public void MoveUp()
    {
        Move(EDirection.Up);
    }

    public void MoveRight()
    {
        Move(EDirection.Right);
    }

    public void MoveDown()
    {
        Move(EDirection.Down);
    }

    public void MoveLeft()
    {
        Move(EDirection.Left);
    }

    /// <summary>
    /// Passing a turn logs an empty move and gives the monster its turn after 0.1 seconds, without
    /// moving the player.
    /// </summary>
    public void MoveWait()
    {
        objectivePanel.Hide();
        if (readyToMove)
        {
            movementLogger.LogPlayerMove(EDirection.None, false);

            readyToMove = false;
            Invoke(nameof(MonstersTurn), 0.1f);
        }
    }

    private void Move(EDirection direction)
    {
        if (cutscene) return;

        objectivePanel.Hide();

        // If the previous step's monster turn is still scheduled, it runs immediately and the
        // scheduled call is cancelled. Fast input therefore never skips the monster's move or runs
        // it twice. A turn that catches the player drops the input.
        if (!readyToMove)
        {
            MonstersTurn();
            CancelInvoke(nameof(MonstersTurn));
            if (cutscene) return;

            readyToMove = true;
        }
        
        if (readyToMove)
        {
            readyToMove = false;

            bool success = player.Move(direction);
            if(success)
            {
                // The trail gains a point only when the step succeeded. The entrance marker is
                // revealed after the first real step on maps where the player is visible.
                UpdatePlayerIconPosition(true);
                animator.SetTrigger("Step");
                if (mapData.playerVisible) entranceIcon.SetActive(true);
            } else
            {
                animator.SetTrigger("HitWall");
            }

            // Bumping a wall is logged as well and still costs a turn.
            movementLogger.LogPlayerMove(direction, !success);

            // Reaching the treasure ends the level at once; no monster turn is scheduled, and the
            // cutscene flag blocks further input.
            if (mapData.hasTreasure && mapData.victorySpawn == player.position)
            {
                if (!cutscene)
                {
                    cutscene = true;
                    BeatLevel();
                    animator.SetTrigger("Treasure");
                }
                return;
            }

            // With a monster, its turn waits 0.5 seconds so the step animation can play first;
            // without one, 0.1 seconds.
            Invoke(nameof(MonstersTurn), mapData.hasMonster ? 0.5f : 0.1f);
        }
    }

    private void MonstersTurn()
    {
        if (mapData.hasMonster)
        {
            // The cage shows as broken from the monster's first turn, and SetVisibility restores
            // the intact sprite.
            cageIcon.GetComponent<SpriteRenderer>().sprite = cageBrokenImage;
            if(mapData.monsterVisible) monsterIcon.SetActive(true);

            monsterLogIcon.SetActive(true);

            // The monster recomputes its path toward the player's current cell every turn before
            // stepping.
            monster.CalculatePath(player.position);
            EDirection monsterMove = monster.Move();

            UpdateMonsterIconPosition(true);

            // The counter drops on every monster turn. When thunder is on and it reaches zero,
            // that turn logs thunder and flashes lightning instead of a hint, and a new delay is
            // drawn.
            nextThunder--;
            if(mapData.hasThunder && nextThunder <= 0)
            {
                movementLogger.LogMonsterThunder();
                LightningFlash();
                nextThunder = Random.Range(mapData.minThunderDelay, mapData.maxThunderDelay);
            } else
            {
                switch (mapData.monsterHintType)
                {
                    case EMonsterHintType.Direction:
                        movementLogger.LogMonsterMove(monsterMove);
                        break;
                    case EMonsterHintType.None:
                        // The no-direction hint reports only the terrain under the monster: puddle
                        // for obstacle type 1, brick for anything else.
                        if (mapData.nodes[monster.position.x][monster.position.y].obstacle == 1)
                        {
                            movementLogger.LogMonsterPuddle();
                        }
                        else
                        {
                            movementLogger.LogMonsterBrick();
                        }
                        break;
                    case EMonsterHintType.Mixed:
                        // In mixed mode each turn has a 50% chance of logging the direction, and
                        // otherwise the terrain hint.
                        if(Random.Range(0, 100) < 50)
                        {
                            movementLogger.LogMonsterMove(monsterMove);
                        }
                        else if (mapData.nodes[monster.position.x][monster.position.y].obstacle == 1)
                        {
                            movementLogger.LogMonsterPuddle();
                        }
                        else
                        {
                            movementLogger.LogMonsterBrick();
                        }
                        break;
                }
            }

            // A catch starts the death animation and leaves readyToMove false; input stays blocked
            // by the cutscene flag until StartMatch.
            if (player.position == monster.position)
            {
                if (!cutscene)
                {
                    cutscene = true;
                    animator.SetTrigger(fastAnimations ? "DeathFast" : "Death");
                }
            } else
            {
                readyToMove = true;
            }
        } else
        {
            readyToMove = true;
            movementLogger.LogMonsterMove(EDirection.None);
        }
    }

    private void UpdateEntranceIconPosition()
    {
        if (entranceIcon != null)
        {
            // Called at match start, so the entrance marker stays on the player's spawn cell. The
            // +0.5 offsets centre it in the cell, and z -1 draws it in front.
            Vector2 pos = mapData.MapToWorld(player.position);
            Vector3 iconPos = new Vector3(pos.x + 0.5f, pos.y + 0.5f, -1);

            entranceIcon.transform.localPosition = iconPos;
        }
    }

    private void UpdatePlayerIconPosition(bool addLine)
    {
        if (entranceIcon != null)
        {
            Vector2 pos = mapData.MapToWorld(player.position);
            Vector3 iconPos = new Vector3(pos.x + 0.5f, pos.y + 0.5f, -1);

            // The player trail is offset by +0.05 and the monster trail by -0.05 in x and y, so
            // the two stay visible where they share a path.
            Vector3 lineDisplacement = Vector3.one * 0.05f;

            playerIcon.transform.localPosition = iconPos;

            if (addLine)
            {
                playerLine.positionCount++;
                playerLine.SetPosition(playerLine.positionCount - 1, iconPos + lineDisplacement);
            }
            else
            {
                // Without addLine the trail restarts with a single point at the current cell;
                // StartMatch uses this for each new match.
                playerLine.positionCount = 1;
                playerLine.SetPosition(0, iconPos + lineDisplacement);
            }
        }
    }

    private void UpdateCageIconPosition()
    {
        if(monsterIcon != null)
        {
            // Called only from StartMatch, so the cage marks the monster's spawn cell.
            Vector2 pos = mapData.MapToWorld(monster.position);
            Vector3 iconPos = new Vector3(pos.x + 0.5f, pos.y + 0.5f, -1);

            cageIcon.transform.localPosition = iconPos;
        }
    }

    private void UpdateMonsterIconPosition(bool addLine)
    {
        if(monsterIcon != null)
        {
            Vector2 pos = mapData.MapToWorld(monster.position);
            Vector3 iconPos = new Vector3(pos.x + 0.5f, pos.y + 0.5f, -1);

            Vector3 lineDisplacement = new Vector3(-0.05f, -0.05f, 0.05f);

            monsterIcon.transform.localPosition = iconPos;

            if (addLine)
            {
                monsterLine.positionCount++;
                monsterLine.SetPosition(monsterLine.positionCount - 1, iconPos + lineDisplacement);
            }
            else
            {
                monsterLine.positionCount = 1;
                monsterLine.SetPosition(0, iconPos + lineDisplacement);
            }
        }        
    }

    private void UpdateVictoryIconPosition()
    {
        // A negative x in victorySpawn means no treasure position, and the icon is left where it
        // is.
        if(victoryIcon != null && mapData.victorySpawn.x >= 0)
        {
            Vector2 pos = mapData.MapToWorld(mapData.victorySpawn);
            Vector3 iconPos = new Vector3(pos.x + 0.5f, pos.y + 0.5f, -1);

            victoryIcon.transform.localPosition = iconPos;
        }
    }

    private void OnDrawGizmos()
    {
        // Editor-only aid: the player is drawn green and the monster red at their cell centres.
        if(player != null)
        {
            Gizmos.color = Color.green;
            Vector2 pos = mapData.MapToWorld(player.position);
            Gizmos.DrawSphere(new Vector3(pos.x + 0.5f, pos.y  + 0.5f, 0), 0.5f);
        }

        if(monster != null)
        {
            Gizmos.color = Color.red;
            Vector2 pos = mapData.MapToWorld(monster.position);
            Gizmos.DrawSphere(new Vector3(pos.x + 0.5f, pos.y + 0.5f, 0), 0.5f);
        }
    }

    /// <summary>
    /// Each call flips between the movement and shooting panels; Update uses the same flag to route
    /// direction keys.
    /// </summary>
    public void ToggleControls()
    {
        shooting = !shooting;

        movementPanel.SetActive(!shooting);
        shootingPanel.SetActive(shooting);
    }

    public void SetSpecialButtons(bool active)
    {
        specialPanel.SetActive(active);
    }

    public void ShootUp()
    {
        Shoot(EDirection.Up);
    }

    public void ShootRight()
    {
        Shoot(EDirection.Right);
    }

    public void ShootDown()
    {
        Shoot(EDirection.Down);
    }

    public void ShootLeft()
    {
        Shoot(EDirection.Left);
    }

    public void StartMatch()
    {
        backgroundPanel.SetActive(false);
        bottomPanel.SetActive(true);

        // Resets per-match state so a new match starts unlocked: the cutscene flag is cleared and
        // leftover panels from the last match are closed.
        AudioManager.Instance.StopAllLoops();
        cutscene = false;
        if (gameOverPanel != null) gameOverPanel.SetActive(false);
        if (victoryPanel != null) victoryPanel.gameObject.SetActive(false);
        if (pauseMenu != null) pauseMenu.SetActive(false);

        ShowObjective();

        // Must run before the assignments below, which copy the spawns it may choose.
        RandomizePositions(mapData.playerRandomPos, mapData.monsterRandomPos);

        // Thunder is drawn the same way MonstersTurn redraws it. Without thunder the counter keeps
        // its old value and is ignored.
        if (mapData.hasThunder)
            nextThunder = Random.Range(mapData.minThunderDelay, mapData.maxThunderDelay);
        
        monster.position = mapData.monsterSpawn;
        monster.lastDirection = EDirection.None;
        player.position = mapData.playerSpawn;

        // Each icon and both trails are anchored to the new spawns. The trails restart here
        // because addLine is false.
        UpdateEntranceIconPosition();
        UpdatePlayerIconPosition(false);
        UpdateMonsterIconPosition(false);
        UpdateCageIconPosition();
        UpdateVictoryIconPosition();

        if (movementLogger != null)
            movementLogger.Clear();

        SetVisibility();
        if(mapData.hasGun)
        {
            animator.SetTrigger("BeginGun");
        } else
        {
            animator.SetTrigger("Begin");
        }
        
        // Every match starts with the movement controls showing.
        shooting = false;
        movementPanel.SetActive(!shooting);
        shootingPanel.SetActive(shooting);
    }

    public void Shoot(EDirection direction)
    {
        if (cutscene) return;

        // Like Move, a pending monster turn is resolved first, so the shot is checked against the
        // monster's updated position, and a turn that catches the player drops the shot.
        if (!readyToMove)
        {
            MonstersTurn();
            CancelInvoke(nameof(MonstersTurn));
            if (cutscene) return;

            readyToMove = true;
        }

        // Every shot ends the match: a hit wins the level, a miss plays the miss animation, and
        // both set the cutscene flag.
        if(ShotHits(direction))
        {
            cutscene = true;
            BeatLevel();
            animator.SetTrigger(fastAnimations ? "HitFast" : "Hit");
        } else
        {
            cutscene = true;
            animator.SetTrigger(fastAnimations ? "MissFast" : "Miss");
        }
    } 
    
    public void BeatLevel()
    {
        if (playingForTrophy == ETrophy.Puzzle)
        {
            // Puzzle keys count wins for that puzzle id; campaign keys just record 1.
            string key = "Puzzle" + trophyID;
            int value = PlayerPrefs.GetInt(key);
            PlayerPrefs.SetInt(key, value + 1);
        }
        if(playingForTrophy == ETrophy.Campaign)
        {           
            PlayerPrefs.SetInt("Campaign" + trophyID, 1);
        }

        // Levels unlock only when the current campaign level is beyond the saved one, so replaying
        // an older level changes nothing.
        if(currentLevel > lastBeatLevel)
        {
            lastBeatLevel = currentLevel;
            levelSelectPanel.SetActive(true);
            levelSelection.SetLastBeatLevel(lastBeatLevel);
            levelSelectPanel.SetActive(false);
            PlayerPrefs.SetInt("UnlockedLevels", lastBeatLevel);
        }
    }

    public void GameEnd_Crown()
    {
        crownPanel.SetActive(true);
        animator.SetTrigger("Crown");
    }

    public void Victory()
    {
        // Winning the campaign trophy with id 4 shows the crown ending instead of the normal
        // victory panel.
        if(playingForTrophy == ETrophy.Campaign && trophyID == 4)
        {
            GameEnd_Crown();
            return;
        }

        // After a win the whole board is revealed: the entrance, the monster, its cage and both
        // trails.
        entranceIcon.SetActive(true);
        cageIcon.SetActive(mapData.hasMonster);
        monsterIcon.SetActive(mapData.hasMonster);
        monsterIcon.GetComponent<SpriteRenderer>().color = Color.white;

        playerIcon.SetActive(true);
        playerIcon.GetComponent<SpriteRenderer>().color = Color.white;

        victoryPanel.gameObject.SetActive(true);
        monsterLine.gameObject.SetActive(true);
        playerLine.gameObject.SetActive(true);

        shooting = false;

        bottomPanel.SetActive(false);
        shootingPanel.SetActive(false);

        // Restored so that Move and Shoot do not try to resolve a pending monster turn in the next
        // match.
        readyToMove = true;

        victoryPanel.ShowTreasure(playingForTrophy, trophyID);
    }

    public void GameOver()
    {
        // Like Victory, the board is revealed so the player can see how they were caught. The cage
        // is shown even on maps without a monster.
        monsterLine.gameObject.SetActive(true);
        playerLine.gameObject.SetActive(true);

        gameOverPanel.SetActive(true);

        entranceIcon.SetActive(true);

        monsterIcon.SetActive(mapData.hasMonster);
        monsterIcon.GetComponent<SpriteRenderer>().color = Color.white;

        playerIcon.SetActive(true);
        playerIcon.GetComponent<SpriteRenderer>().color = Color.white;

        cageIcon.SetActive(true);

        shooting = false;

        bottomPanel.SetActive(false);
        shootingPanel.SetActive(false);

        readyToMove = true;
    }

    public void TogglePauseMenu()
    {
        AudioManager.Instance.PlaySFX(SFX.Click);
        pauseMenu.SetActive(!pauseMenu.activeSelf);
    }

    private bool ShotHits(EDirection direction)
    {
        // A shot can only hit if player and monster share a row or column.
        if(player.position.x != monster.position.x && player.position.y != monster.position.y)
        {
            return false;
        }

        int x = player.position.x;
        int y = player.position.y;

        int xMod = 0;
        int yMod = 0;

        byte connectionBit = 0;

        switch (direction)
        {
            // Each direction gives a step and the connection bit that must be open to leave a cell
            // that way. Example: player at (2,3), monster at (2,5), shooting Up: if (2,3) and
            // (2,4) both have bit 2, the walk reaches (2,5) and hits; a wall on either cell stops
            // it and misses.
            case EDirection.Right: xMod = 1; connectionBit = 1; break;
            case EDirection.Down: yMod = -1; connectionBit = 8; break;
            case EDirection.Left: xMod = -1; connectionBit = 4; break;
            case EDirection.Up: yMod = 1; connectionBit = 2; break;
        }

        // The shot travels only through open sides and stops at the first wall. EDirection.None
        // leaves the bit at 0 and always misses.
        while ((mapData.nodes[x][y].connections & connectionBit) > 0)
        {
            x += xMod;
            y += yMod;

            // Leaving the grid ends the shot as a miss before the next node lookup.
            if (x < 0 || y < 0 || x >= mapData.size || y >= mapData.size) return false;

            if (monster.position.x == x && monster.position.y == y)
            {
                return true;
            }
        }
        return false;
    }  
    
    public void SkipAnimation()
    {
        // Skipping the intro brings up a scheduled help panel at once, unless it was already shown
        // in this level.
        CancelInvoke("ShowHelpPanel");
        if(!helpPanelAlreadyShown)
        {
            ShowHelpPanel();
        }
        animator.SetTrigger("Skip");
    }

    /// <summary>
    /// Closing help brings the objective back for its usual 2.5 seconds.
    /// </summary>
    public void HideHelpPanel()
    {
        helpPanel.Hide();
        ShowObjective();
    }

    public void GotoMainMenu()
    {
        GotoMenu(EMenu.Main);
    }

    public void GotoLevelSelectMenu()
    {
        GotoMenu(EMenu.LevelSelect);
    }

    public void GotoPlayMenu()
    {
        GotoMenu(EMenu.Play);
    }

    public void GotoPuzzleMenu()
    {
        GotoMenu(EMenu.Puzzle);
    }

    public void GotoOptionsMenu()
    {
        GotoMenu(EMenu.Options);
    }

    public void GotoTreasuresMenu()
    {
        GotoMenu(EMenu.Treasure);
    }

    /// <summary>
    /// Exactly one menu panel stays active, matching menu, and the crown panel is always closed.
    /// The choice is stored for ReturnToLastMenu.
    /// </summary>
    public void GotoMenu(EMenu menu)
    {
        AudioManager.Instance.PlaySFX(SFX.Click);

        lastMenu = menu;
        backgroundPanel.SetActive(true);

        menuPanel.SetActive(menu == EMenu.Main);
        playPanel.SetActive(menu == EMenu.Play);
        levelSelectPanel.SetActive(menu == EMenu.LevelSelect);
        puzzlePanel.SetActive(menu == EMenu.Puzzle);
        optionsPanel.SetActive(menu == EMenu.Options);
        treasuresPanel.SetActive(menu == EMenu.Treasure);
        crownPanel.SetActive(false);
    }

    /// <summary>
    /// Closes every in-game overlay before reopening the menu the player came from.
    /// </summary>
    public void ReturnToLastMenu()
    {
        AudioManager.Instance.PlaySFX(SFX.Click);
        AudioManager.Instance.StopAllLoops();

        pauseMenu.SetActive(false);
        victoryPanel.gameObject.SetActive(false);
        gameOverPanel.SetActive(false);

        GotoMenu(lastMenu);
    }

    /// <summary>
    /// Resets unlocked levels and clears every trophy key: Campaign0..4 and Puzzle0..35, matching
    /// the puzzle id range built in StartPuzzle.
    /// </summary>
    public void ResetProgress()
    {
        AudioManager.Instance.PlaySFX(SFX.Click);

        lastBeatLevel = 0;
        levelSelectPanel.SetActive(true);
        levelSelection.SetLastBeatLevel(lastBeatLevel);
        levelSelectPanel.SetActive(false);
        PlayerPrefs.SetInt("UnlockedLevels", lastBeatLevel);
        for(int i = 0; i < 5; i++)
        {
            PlayerPrefs.SetInt("Campaign" + i, 0);
        }
        for (int i = 0; i < 36; i++)
        {
            PlayerPrefs.SetInt("Puzzle" + i, 0);
        }
    }

    /// <summary>
    /// Unlocks one more level than before, saves it, and refreshes the level selection.
    /// </summary>
    public void CheatProgress()
    {
        AudioManager.Instance.PlaySFX(SFX.Click);

        lastBeatLevel++;
        levelSelectPanel.SetActive(true);
        levelSelection.SetLastBeatLevel(lastBeatLevel);
        levelSelectPanel.SetActive(false);
        PlayerPrefs.SetInt("UnlockedLevels", lastBeatLevel);
    }   
    
    /// <summary>
    /// Only stored here; the flag takes effect when the next death, hit or miss animation is
    /// chosen.
    /// </summary>
    public void OnFastAnimationsToggle(bool setFastAnimations)
    {
        fastAnimations = setFastAnimations;
        PlayerPrefs.SetInt("FastAnimations", setFastAnimations ? 1 : 0);
    }

    public void OnSoundToggle(bool setSound)
    {
        sound = setSound;
        AudioManager.Instance.hasSound = setSound;
        PlayerPrefs.SetInt("Sound", setSound ? 1 : 0);
    }

    /// <summary>
    /// Shows the lightning effect for 0.2 seconds, then EndLightningFlash hides it.
    /// </summary>
    public void LightningFlash()
    {
        lightningVFX.SetActive(true);
        Invoke("EndLightningFlash", 0.2f);
    }

    private void EndLightningFlash()
    {
        lightningVFX.SetActive(false);
    }

    /// <summary>
    /// Both methods only set the loading screen animator's bool; the animator controller does the
    /// actual fade.
    /// </summary>
    public void FadeOut()
    {
        loadingScreen.SetBool("loading", true);
    }
    public void FadeIn()
    {
        loadingScreen.SetBool("loading", false);
    }

    /// <summary>
    /// Marks setup as done so Start never repeats it, and stores sound as on, which Start then
    /// reads.
    /// </summary>
    public void FirstTimeSetup()
    {
        PlayerPrefs.SetInt("FirstTimeSetup", 1);
        PlayerPrefs.SetInt("Sound", 1);
    }
}
