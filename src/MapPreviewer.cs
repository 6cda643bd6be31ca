/*
 * Builds a clickable list of map files and draws a tile preview of the one picked. Start runs
 * LoadData, which makes one button per text asset in the Small, Medium and Large map folders. A
 * click calls SelectMap, which loads that map through GameScript, tells the puzzle menu it was
 * chosen, and rebuilds the preview grid from the map's node connections.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapPreviewer : MonoBehaviour
{
    public GameScript gameScript;
    public PuzzleMenuScript puzzleMenu;
    public Sprite[] mazeSprites;
    public GridLayoutGroup layout;
    public GameObject mapButtonPrefab;
    public RectTransform mapButtonContainer;
    public GameObject mapPreviewTilePrefab;

    public Text mapNameDisplay;

    void Start()
    {
        LoadData();
    }

    public void LoadData()
    {
        LoadMapFilesFrom("Small");
        LoadMapFilesFrom("Medium");
        LoadMapFilesFrom("Large");
    }

    public void PreviewMapData(MapData data)
    {
        // Cells are square and sized so that data.size of them fill the layout's width; a
        // 600-unit-wide layout and a size-12 map give 50-unit cells.
        float scale = layout.gameObject.GetComponent<RectTransform>().sizeDelta.x / data.size;
        layout.cellSize = Vector2.one * scale;

        foreach (Transform child in layout.transform)
        {
            Destroy(child.gameObject);
        }

        for (int y = 0; y < data.size; y++)
        {
            for (int x = 0; x < data.size; x++)
            {
                Image image = Instantiate(mapPreviewTilePrefab, layout.transform).GetComponent<Image>();
                // The connections byte is used directly as an index, so mazeSprites needs an entry
                // for every connections value a map can hold.
                image.sprite = mazeSprites[data.nodes[x][y].connections];
            }
        }

        mapNameDisplay.text = data.name;
    }

    /// <summary>
    /// Only file names are used here; each map is parsed later through GameScript.LoadMap when its
    /// button is clicked.
    /// </summary>
    void LoadMapFilesFrom(string folder)
    {
        TextAsset[] files = Resources.LoadAll<TextAsset>("Maps/" + folder);
        foreach (TextAsset textAsset in files)
        {
            string filename = textAsset.name;
            CreateMapLoadButton(folder, filename);
        }
    }



    private void CreateMapLoadButton(string folder, string filename)
    {
        GameObject button = Instantiate(mapButtonPrefab);
        button.transform.SetParent(mapButtonContainer);
        // SetParent keeps the world transform, so scale and local z are reset to sit flat in the
        // container.
        button.transform.localScale = Vector3.one;
        button.transform.localPosition = new Vector3(button.transform.localPosition.x, button.transform.localPosition.y, 0f);

        button.GetComponentInChildren<Text>().text = filename;

        button.GetComponent<Button>().onClick.AddListener(() => SelectMap(folder, filename));
    }

    public void SelectMap(string folder, string filename)
    {
        MapData data = gameScript.LoadMap(folder + "/" + filename, 0);
        data.name = filename;
        puzzleMenu.ChooseLevel(folder + "/" + filename);
        PreviewMapData(data);
    }
}
