/*
 * Runs a maze editor on top of GameScript's tilemaps and its shared MapData. Update turns mouse
 * input into edits. Dragging between adjacent cells adds connection bits to both cells (left
 * button) or removes them (right button), then redraws both tiles. The placement modes chosen by
 * the On… handlers set spawn cells or toggle obstacles instead. UI fields and toggles write
 * straight into MapData, and UpdateMarkers redraws the spawn markers. Start builds one load button
 * per map asset; LoadMap refreshes every field, and SaveMap writes MapData back as text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class MapEditorScript : MonoBehaviour
{
    [SerializeField] private GameScript game;

    /// <summary>
    /// True while a drag should add connections; a right-button press sets it false, which makes
    /// drags erase connections.
    /// </summary>
    private bool drawing;

    /// <summary>
    /// Drag editing is skipped while this is Unloaded; LoadMap and OnDrawMaze set it to Main.
    /// </summary>
    private EditorState state;

    [SerializeField] private GameObject mapButtonPrefab;
    [SerializeField] private RectTransform mapButtonContainer;

    [SerializeField] private Transform playerMarker;
    [SerializeField] private Transform monsterMarker;
    [SerializeField] private Transform treasureMarker;


    [SerializeField] private InputField sizeInput;
    [SerializeField] private InputField nameInput;
    [SerializeField] private InputField objectiveInput;

    [SerializeField] private Dropdown monsterHintTypeDropdown;

    /// <summary>
    /// Tilemap-local cell under the mouse at press time, advanced cell by cell during a drag.
    /// </summary>
    private Vector2Int currentCursor;
    /// <summary>
    /// Set once the cursor leaves the cell it was pressed in; a release after a drag does not move
    /// the player or the monster.
    /// </summary>
    private bool dragged;

    /// <summary>
    /// Same MapData object as game.mapData, captured in Start.
    /// </summary>
    private MapData mapData;

    [SerializeField] private Toggle hasThunderToggle;
    [SerializeField] private InputField minThunderInput;
    [SerializeField] private InputField maxThunderInput;
    [SerializeField] private InputField minDistanceInput;
    [SerializeField] private Toggle playerVisibleToggle;
    [SerializeField] private Toggle hasGunToggle;
    [SerializeField] private Toggle playerRandomPosToggle;
    [SerializeField] private Toggle monsterPresentToggle;
    [SerializeField] private Toggle monsterVisibleToggle;
    [SerializeField] private Toggle monsterRandomPosToggle;
    [SerializeField] private Toggle treasurePresentToggle;
    [SerializeField] private Toggle canMoveToggle;

    void Start()
    {
        mapData = game.mapData;
        nameInput.text = mapData.name;
        sizeInput.text = mapData.size.ToString();
        objectiveInput.text = mapData.objective;

        List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
        // The dropdown index is cast straight to and from EMonsterHintType, so each option's
        // position is treated as that enum's integer value.
        foreach (var type in Enum.GetValues(typeof(EMonsterHintType)))
        {
            Dropdown.OptionData option = new Dropdown.OptionData(type.ToString());
            options.Add(option);
        }

        monsterHintTypeDropdown.ClearOptions();
        monsterHintTypeDropdown.AddOptions(options);

        //Get map files
        LoadMapFilesFrom("Campaign");
        // Each folder adds its buttons to the same container, in the order of these calls.
        LoadMapFilesFrom("Small");
        LoadMapFilesFrom("Medium");
        LoadMapFilesFrom("Large");
    }

    public Vector3 GetWorldClick()
    {
        // Converts the mouse position from screen to world with the main camera, then into the
        // maze tilemap's local space, where one unit is one cell and the map is centred on the
        // origin.
        return game.mazeTilemap.WorldToLocal(Camera.main.ScreenToWorldPoint(Input.mousePosition));
    }

    public Vector3 GetOffsetWorldClick()
    {
        // Adds the integer half size so cell indices start at 0 on the low edge; with size 6, a
        // local x of -2.7 becomes 0.3 and casts to 0.
        var s = mapData.size;
        return game.mazeTilemap.WorldToLocal(Camera.main.ScreenToWorldPoint(Input.mousePosition)) +
               new Vector3(s / 2, s / 2);
    }

    public Vector3 TileToWorld(Vector3 local)
    {
        // Inverse of the tilemap step in GetWorldClick; UpdateMarkers uses it to place the
        // markers.
        return game.mazeTilemap.LocalToWorld(local);
    }

    void Update()
    {
        // On press, remember the cell and reset drag tracking; a left press also runs the current
        // placement mode.
        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
        {
            Vector3 worldClick = GetWorldClick();
            Vector3 offsetWorldClick = GetOffsetWorldClick();

            if (ValidClickPosition(worldClick))
            {
                // FloorToInt keeps negative coordinates in the correct cell: -0.3 floors to -1,
                // while an int cast would give 0.
                currentCursor = new Vector2Int(Mathf.FloorToInt(worldClick.x), Mathf.FloorToInt(worldClick.y));
                dragged = false;
                if (Input.GetMouseButtonDown(0))
                {
                    switch (state)
                    {
                        case EditorState.Main:
                            drawing = true;
                            break;
                        case EditorState.PlacingPlayer:
                            // Spawns are stored in map indices taken from the offset click, unlike
                            // currentCursor, which stays in tilemap-local cells.
                            mapData.playerSpawn = new Vector2Int((int)offsetWorldClick.x, (int)offsetWorldClick.y);
                            UpdateMarkers();
                            state = EditorState.Main;
                            break;
                        case EditorState.PlacingMonster:
                            mapData.monsterSpawn = new Vector2Int((int)offsetWorldClick.x, (int)offsetWorldClick.y);
                            // Placing a monster or a treasure also enables it, so its marker shows
                            // at once.
                            mapData.hasMonster = true;
                            UpdateMarkers();
                            state = EditorState.Main;
                            break;
                        case EditorState.PlacingTreasure:
                            mapData.victorySpawn = new Vector2Int((int)offsetWorldClick.x, (int)offsetWorldClick.y);
                            mapData.hasTreasure = true;
                            UpdateMarkers();
                            state = EditorState.Main;
                            break;
                        case EditorState.PlacingPuddles:
                            // Toggles obstacle value 1: an existing obstacle is cleared along with
                            // its tile; otherwise one is set and the first obstacle sprite is
                            // drawn at the clicked cell.
                            var nodePos = mapData.WorldToMap(currentCursor);
                            if (mapData.nodes[nodePos.x][nodePos.y].obstacle == 1)
                            {
                                mapData.nodes[nodePos.x][nodePos.y].obstacle = 0;
                                game.obstacleTilemap.SetTile(new Vector3Int(currentCursor.x, currentCursor.y, 0), null);
                            }
                            else
                            {
                                mapData.nodes[nodePos.x][nodePos.y].obstacle = 1;
                                game.obstacleTilemap.SetTile(new Vector3Int(currentCursor.x, currentCursor.y, 0),
                                    game.obstacleSprites[0]);
                            }
                            break;
                        case EditorState.Unloaded:
                            break;
                    }

                    // Every left press, placement clicks included, leaves the editor in add mode.
                    drawing = true;
                }
                else
                {
                    // A right press switches the following drag to erase mode.
                    drawing = false;
                }
            }
        }

        // While a button is held in Main mode, each time the mouse enters a new cell, the edge
        // between it and the previous cell is edited.
        if (state != EditorState.Unloaded)
        {
            if (Input.GetMouseButton(0) || Input.GetMouseButton(1))
            {
                Vector3 worldClick = GetWorldClick();
                if (ValidClickPosition(worldClick))
                {
                    Vector2Int pos = new Vector2Int(Mathf.FloorToInt(worldClick.x), Mathf.FloorToInt(worldClick.y));
                    if (state == EditorState.Main)
                    {
                        if (currentCursor != pos)
                        {
                            dragged = true;
                            Vector2Int mapPos1 = mapData.WorldToMap(currentCursor);
                            Vector2Int mapPos2 = mapData.WorldToMap(pos);
                            // Only moves to a neighbouring cell change connections; a diagonal or
                            // longer jump updates the cursor without touching walls.
                            if (Mathf.Abs(mapPos2.x - mapPos1.x) + Mathf.Abs(mapPos2.y - mapPos1.y) == 1)
                            {
                                // Both cells must be inside the map so the node lookups stay in
                                // range.
                                if (IsVectorInMap(mapPos1) && IsVectorInMap(mapPos2))
                                {
                                    byte newCon1;
                                    byte newCon2;

                                    // Uses the same bits as MapData.GetNeighbors (1 = +x, 2 = +y,
                                    // 4 = -x, 8 = -y): the first cell gains the bit toward the
                                    // second, and the second gains the opposite bit. Moving from
                                    // (2,3) to (3,3) ORs 1 into the first cell and 4 into the
                                    // second.
                                    if (drawing)
                                    {
                                        byte add1 = 15;
                                        byte add2 = 15;
                                        if (mapPos2.x > mapPos1.x)
                                        {
                                            add1 = 1;
                                            add2 = 4;
                                        }

                                        if (mapPos2.x < mapPos1.x)
                                        {
                                            add1 = 4;
                                            add2 = 1;
                                        }

                                        if (mapPos2.y > mapPos1.y)
                                        {
                                            add1 = 2;
                                            add2 = 8;
                                        }

                                        if (mapPos2.y < mapPos1.y)
                                        {
                                            add1 = 8;
                                            add2 = 2;
                                        }

                                        newCon1 = (byte)(mapData.nodes[mapPos1.x][mapPos1.y].connections | add1);
                                        newCon2 = (byte)(mapData.nodes[mapPos2.x][mapPos2.y].connections | add2);
                                    }
                                    else
                                    {
                                        // Erasing ANDs each cell with a four-bit mask that clears
                                        // one bit: 14 clears 1, 11 clears 4, 13 clears 2, 7 clears
                                        // 8. For example, connections 5 AND 14 gives 4.
                                        byte mask1 = 0;
                                        byte mask2 = 0;
                                        if (mapPos2.x > mapPos1.x)
                                        {
                                            mask1 = 14;
                                            mask2 = 11;
                                        }

                                        if (mapPos2.x < mapPos1.x)
                                        {
                                            mask1 = 11;
                                            mask2 = 14;
                                        }

                                        if (mapPos2.y > mapPos1.y)
                                        {
                                            mask1 = 13;
                                            mask2 = 7;
                                        }

                                        if (mapPos2.y < mapPos1.y)
                                        {
                                            mask1 = 7;
                                            mask2 = 13;
                                        }

                                        newCon1 = (byte)(mapData.nodes[mapPos1.x][mapPos1.y].connections & mask1);
                                        newCon2 = (byte)(mapData.nodes[mapPos2.x][mapPos2.y].connections & mask2);
                                    }

                                    // Both nodes are written, so the edge stays two-sided and path
                                    // finding sees it from either end.
                                    mapData.nodes[mapPos1.x][mapPos1.y].connections = newCon1;
                                    mapData.nodes[mapPos2.x][mapPos2.y].connections = newCon2;

                                    // The new connection value, 0 to 15, indexes the first style's
                                    // maze tiles, so each tile shows its open sides.
                                    game.mazeTilemap.SetTile(new Vector3Int(currentCursor.x, currentCursor.y, 0),
                                        game.mapStyles[0].MazeTiles[newCon1]);
                                    game.mazeTilemap.SetTile(new Vector3Int(pos.x, pos.y, 0),
                                        game.mapStyles[0].MazeTiles[newCon2]);
                                }
                            }

                            // The cursor advances even after a jump to a non-adjacent cell, so the
                            // next edge starts from this cell.
                            currentCursor = pos;
                        }
                    }
                }
            }
        }

        // On release without a drag, a left click moves the game's monster and a right click moves
        // the player, both in tilemap-local cells.
        if (Input.GetMouseButtonUp(0) && !dragged)
        {
            Vector3 worldClick = GetWorldClick();
            if (ValidClickPosition(worldClick))
            {
                Vector2Int pos = new Vector2Int(Mathf.FloorToInt(worldClick.x), Mathf.FloorToInt(worldClick.y));
                SetMonsterPosition(pos);
            }
        }

        if (Input.GetMouseButtonUp(1) && !dragged)
        {
            Vector3 worldClick = GetWorldClick();
            if (!ValidClickPosition(worldClick)) return;
            
            Vector2Int pos = new Vector2Int(Mathf.FloorToInt(worldClick.x), Mathf.FloorToInt(worldClick.y));
            SetPlayerPosition(pos);
        }
    }

    public void UpdateMarkers()
    {
        var s = mapData.size;
        // Offset is 0.5 for even sizes and 1 for odd ones, which lands on cell centres: size 6
        // puts index 0 at 0 + 0.5 - 3 = -2.5, and size 5 puts it at 0 + 1 - 2.5 = -1.5.
        float offset = (s % 2) * .5f + .5f;

        playerMarker.position =
            TileToWorld(new Vector3(mapData.playerSpawn.x + offset - s / 2f, mapData.playerSpawn.y + offset - s / 2f));
        monsterMarker.position = TileToWorld(new Vector3(mapData.monsterSpawn.x + offset - s / 2f,
            mapData.monsterSpawn.y + offset - s / 2f));
        treasureMarker.position = TileToWorld(new Vector3(mapData.victorySpawn.x + offset - s / 2f,
            mapData.victorySpawn.y + offset - s / 2f));

        // An actor placed at random gets no marker; an actor that is not visible gets a marker at
        // half alpha.
        if (mapData.playerRandomPos)
        {
            playerMarker.gameObject.SetActive(false);
        }
        else
        {
            playerMarker.gameObject.SetActive(true);
            if (mapData.playerVisible)
            {
                playerMarker.GetComponent<SpriteRenderer>().color = Color.white;
            }
            else
            {
                playerMarker.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0.5f);
            }
        }

        // The monster marker shows only when a monster exists and has a fixed start.
        if (mapData.hasMonster && !mapData.monsterRandomPos)
        {
            monsterMarker.gameObject.SetActive(true);
            if (mapData.monsterVisible)
            {
                monsterMarker.GetComponent<SpriteRenderer>().color = Color.white;
            }
            else
            {
                monsterMarker.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0.5f);
            }
        }
        else
        {
            monsterMarker.gameObject.SetActive(false);
        }

        if (mapData.hasTreasure)
        {
            treasureMarker.gameObject.SetActive(true);
        }
        else
        {
            treasureMarker.gameObject.SetActive(false);
        }
    }

    public void UpdateToggles()
    {
        // The WithoutNotify setters keep the On… handlers from firing, which would write the same
        // values back and redraw the markers.
        monsterHintTypeDropdown.SetValueWithoutNotify((int)game.mapData.monsterHintType);
        hasThunderToggle.SetIsOnWithoutNotify(game.mapData.hasThunder);
        hasGunToggle.SetIsOnWithoutNotify(game.mapData.hasGun);
        monsterPresentToggle.SetIsOnWithoutNotify(game.mapData.hasMonster);
        monsterRandomPosToggle.SetIsOnWithoutNotify(game.mapData.monsterRandomPos);
        monsterVisibleToggle.SetIsOnWithoutNotify(game.mapData.monsterVisible);
        playerRandomPosToggle.SetIsOnWithoutNotify(game.mapData.playerRandomPos);
        playerVisibleToggle.SetIsOnWithoutNotify(game.mapData.playerVisible);
        treasurePresentToggle.SetIsOnWithoutNotify(game.mapData.hasTreasure);
        canMoveToggle.SetIsOnWithoutNotify(game.mapData.canMove);
    }

    public void SetMonsterPosition(Vector2Int pos)
    {
        // Moves the live actor, not the stored spawn cell.
        game.monster.position = pos;
    }

    public void SetPlayerPosition(Vector2Int pos)
    {
        game.player.position = pos;
    }

    public void SetMapSize(string size)
    {
        // Int32.Parse throws on non-numeric text; resizing goes through GameScript rather than
        // MapData.
        game.ResizeMap(Int32.Parse(size));
    }

    public void SetMapName(string name)
    {
        mapData.name = name;
    }

    public void SetMapObjective(string objective)
    {
        mapData.objective = objective;
    }

    public void SetMinThunder(string delay)
    {
        mapData.minThunderDelay = Int32.Parse(delay);
    }

    public void SetMaxThunder(string delay)
    {
        mapData.maxThunderDelay = Int32.Parse(delay);
    }

    public void SetMinDistance(string distance)
    {
        mapData.minMonsterDistance = Int32.Parse(distance);
    }

    bool IsVectorInMap(Vector2Int pos)
    {
        // Bounds check in map indices 0 to size-1.
        return pos.x >= 0 && pos.x < mapData.size && pos.y >= 0 && pos.y < mapData.size;
    }

    public void SaveMap()
    {
        // Header lines: the objective, the hint type as its integer value, then the size.
        string fileText = mapData.objective + "\n";
        fileText += ((int)mapData.monsterHintType).ToString() + "\n";
        fileText += mapData.size.ToString() + "\n";
        // Each grid line lists nodes[y][0..size-1] with two hex digits per node for values 0 to
        // 15, connections first and obstacle second, so connections 10 with obstacle 1 give "A1".
        for (int y = 0; y < mapData.size; y++)
        {
            for (int x = 0; x < mapData.size; x++)
            {
                fileText += mapData.nodes[y][x].connections.ToString("X") +
                            mapData.nodes[y][x].obstacle.ToString("X");
            }

            fileText += "\n";
        }

        // The path is relative to the working directory, and any existing file is overwritten; a
        // name such as Campaign/x from LoadMap keeps its folder.
        StreamWriter sw = new StreamWriter("Assets/Resources/Maps/" + mapData.name + ".txt", false);
        sw.Write(fileText);

        // After the grid, each setting is a keyword line written only under its stated condition,
        // so a missing line means the opposite case.
        if (mapData.playerVisible)
        {
            sw.Write("playerVisible\n");
        }

        if (!mapData.playerRandomPos)
        {
            sw.Write("playerStart " + mapData.playerSpawn.x + " " + mapData.playerSpawn.y + "\n");
        }

        // monsterVisible and a monster start are written only when a monster exists; otherwise
        // noMonster is written instead.
        if (mapData.monsterVisible && mapData.hasMonster)
        {
            sw.Write("monsterVisible\n");
        }

        if (!mapData.hasMonster)
        {
            sw.Write("noMonster\n");
        }
        else if (!mapData.monsterRandomPos)
        {
            sw.Write($"monsterStart {mapData.monsterSpawn.x} {mapData.monsterSpawn.y}\n");
        }

        if (mapData.hasTreasure)
        {
            sw.Write($"victoryPosition {mapData.victorySpawn.x} {mapData.victorySpawn.y}\n");
        }

        // noGun is written only when a monster exists.
        if (!mapData.hasGun && mapData.hasMonster)
        {
            sw.Write("noGun\n");
        }

        if (mapData.hasThunder)
        {
            sw.Write($"thunder {mapData.minThunderDelay} {mapData.maxThunderDelay}\n");
        }

        // minDistance is kept only for random monster placement, and only when it is positive.
        if (mapData.minMonsterDistance > 0 && mapData.monsterRandomPos)
        {
            sw.Write("minDistance " + mapData.minMonsterDistance + "\n");
        }

        if (!mapData.canMove)
        {
            sw.Write("cantMove\n");
        }

        // Close flushes the buffered text to the file.
        sw.Close();
    }

    /// <summary>
    /// Accepts clicks inside the centred map; odd sizes reach one more cell, scaled by the editor's
    /// scale, past the half size on the high edges.
    /// </summary>
    private bool ValidClickPosition(Vector3 worldPos)
    {
        var halfSize = mapData.size/2;
        var d = 1f / transform.localScale.x;
        // With scale 1, size 6 accepts x in (-3, 3] and size 5 accepts x in (-2, 3].
        return worldPos.x > -halfSize && worldPos.x <= halfSize + d * (mapData.size % 2) &&
               worldPos.y > -halfSize && worldPos.y <= halfSize + d * (mapData.size % 2);
    }

    private void LoadMapFilesFrom(string folder)
    {
        // Loads every text asset under Resources/Maps/folder; asset names carry no extension, so
        // each button key has the form folder/name.
        TextAsset[] textAssets = Resources.LoadAll<TextAsset>("Maps/" + folder);
        for (int i = 0; i < textAssets.Length; i++)
        {
            string name = textAssets[i].name;
            CreateMapLoadButton(folder + "/" + name);
        }
    }

    void CreateMapLoadButton(string filename)
    {
        var go = Instantiate(mapButtonPrefab);

        // SetParent keeps the world transform by default, so the scale and the local z are reset
        // to fit the container.
        go.transform.SetParent(mapButtonContainer);
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = new Vector3(go.transform.localPosition.x, go.transform.localPosition.y, 0);

        go.GetComponentInChildren<Text>().text = filename;
        // The lambda captures this call's filename, so each button loads its own map.
        go.GetComponent<Button>().onClick.AddListener(() => LoadMap(filename));
    }

    public void LoadMap(string name)
    {
        // Loads the map into the game, then refreshes every editor field from the loaded data;
        // setting state to Main re-enables drag editing.
        game.LoadMap(name, 0);
        game.mapData.name = name;
        sizeInput.text = mapData.size.ToString();
        nameInput.text = name;
        objectiveInput.text = mapData.objective;

        state = EditorState.Main;

        // The thunder delay fields show 0 while thunder is off.
        minThunderInput.text = game.mapData.hasThunder ? game.mapData.minThunderDelay.ToString() : "0";
        maxThunderInput.text = game.mapData.hasThunder ? game.mapData.maxThunderDelay.ToString() : "0";
        minDistanceInput.text = game.mapData.minMonsterDistance.ToString();

        UpdateMarkers();
        UpdateToggles();

        transform.localPosition = new Vector3(transform.localPosition.x, 2);
    }

    public void OnToggleThunder(bool toggle)
    {
        mapData.hasThunder = hasThunderToggle.isOn;
    }

    public void OnToggleCanMove(bool toggle)
    {
        mapData.canMove = canMoveToggle.isOn;
    }

    public void OnSelectMonsterHintType(int selectedMonsterHintType)
    {
        game.mapData.monsterHintType = (EMonsterHintType)selectedMonsterHintType;
    }

    /// <summary>
    /// A mode switch takes effect on the next left press.
    /// </summary>
    public void OnDrawMaze()
    {
        state = EditorState.Main;
    }

    public void OnPlacePuddles()
    {
        state = EditorState.PlacingPuddles;
    }

    public void OnSetPlayerPosition()
    {
        state = EditorState.PlacingPlayer;
    }

    public void OnSetMonsterPosition()
    {
        state = EditorState.PlacingMonster;
    }

    public void OnSetTreasurePosition()
    {
        state = EditorState.PlacingTreasure;
    }

    public void OnTogglePlayerVisible(bool toggle)
    {
        // The visibility and random-position toggles redraw the markers, because they change
        // marker alpha and whether a marker shows.
        mapData.playerVisible = playerVisibleToggle.isOn;
        UpdateMarkers();
    }

    public void OnTogglePlayerHasGun(bool toggle)
    {
        mapData.hasGun = hasGunToggle.isOn;
        UpdateMarkers();
    }

    public void OnTogglePlayerRandomPos(bool toggle)
    {
        mapData.playerRandomPos = playerRandomPosToggle.isOn;
        UpdateMarkers();
    }

    public void OnToggleMonsterPresent(bool toggle)
    {
        mapData.hasMonster = monsterPresentToggle.isOn;
        UpdateMarkers();
    }

    public void OnToggleMonsterVisible(bool toggle)
    {
        mapData.monsterVisible = monsterVisibleToggle.isOn;
        UpdateMarkers();
    }

    public void OnToggleRandomMonsterPos(bool toggle)
    {
        mapData.monsterRandomPos = monsterRandomPosToggle.isOn;
        UpdateMarkers();
    }

    public void OnToggleTreasurePresent(bool toggle)
    {
        mapData.hasTreasure = treasurePresentToggle.isOn;
        UpdateMarkers();
    }
}
