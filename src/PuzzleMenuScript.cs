/*
 * Holds the puzzle setup chosen with three button groups and starts the puzzle. Each group's click
 * sets one index (size, hint or thunder) and recolours its buttons so only the selected one shows
 * selectedButton. MapPreviewer can call ChooseLevel to fix a specific map; otherwise StartPuzzle
 * hands GameScript a random map from the folder matching the size.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PuzzleMenuScript : MonoBehaviour
{
    [SerializeField]
    GameScript gameScript;
    [SerializeField]
    Color selectedButton;
    [SerializeField]
    Color deselectedButton;

    [SerializeField]
    Button[] sizeButtons;
    [SerializeField]
    Button[] hintButtons;
    [SerializeField]
    Button[] thunderButtons;

    /// <summary>
    /// Size index: 0 is a chosen map, 1 Small, 2 Medium and 3 Large, matching the folder switch in
    /// PickRandomLevel.
    /// </summary>
    int size = 0;
    int previousSize = 0;
    int hint = 0;
    int thunder = 0;
    bool chosen = false;
    string chosenLevel;

    void Start()
    {
        for (int i = 0; i < sizeButtons.Length; i++)
        {
            // The loop variable is copied so each listener keeps its own index; capturing i would
            // give every listener the final value.
            int x = i;
            sizeButtons[i].onClick.AddListener(() => SetSize(x));
        }

        for (int i = 0; i < hintButtons.Length; i++)
        {
            int x = i;
            hintButtons[i].onClick.AddListener(() => SetHint(x));
        }

        for (int i = 0; i < thunderButtons.Length; i++)
        {
            int x = i;
            thunderButtons[i].onClick.AddListener(() => SetThunder(x));
        }

        SetSize(2);
        SetHint(0);
        SetThunder(0);
    }

    /// <summary>
    /// Any size click drops a previously chosen map. previousSize ends up holding the size before
    /// this call: from size 2, picking 0 leaves previousSize at 2, and Cancel then restores 2 while
    /// setting previousSize to 0.
    /// </summary>
    void SetSize(int size)
    {
        if(this.size != previousSize)
        {
            previousSize = this.size;
        }

        chosen = false;

        this.size = size;
        for (int i = 0; i < sizeButtons.Length; i++)
        {
            if(i == size)
            {
                sizeButtons[i].image.color = selectedButton;
            }
            else
            {
                sizeButtons[i].image.color = deselectedButton;
            }
        }
    }

    void SetHint(int hint)
    {
        this.hint = hint;
        for (int i = 0; i < hintButtons.Length; i++)
        {
            if (i == hint)
            {
                hintButtons[i].image.color = selectedButton;
            }
            else
            {
                hintButtons[i].image.color = deselectedButton;
            }
        }
    }

    void SetThunder(int thunder)
    {
        this.thunder = thunder;
        for (int i = 0; i < thunderButtons.Length; i++)
        {
            if (i == thunder)
            {
                thunderButtons[i].image.color = selectedButton;
            }
            else
            {
                thunderButtons[i].image.color = deselectedButton;
            }
        }
    }

    /// <summary>
    /// Uses the chosen map if one was picked since the last size change, otherwise a random one for
    /// the current size.
    /// </summary>
    public void StartPuzzle()
    {
        if (chosen)
            gameScript.StartPuzzle(chosenLevel, size, hint, thunder);
        else
            gameScript.StartPuzzle(PickRandomLevel(), size, hint, thunder);
    }

    public void ChooseLevel(string filename)
    {
        chosen = true;
        chosenLevel = filename;
    }

    /// <summary>
    /// Returns a "Folder/name" path; size 0 or an empty folder logs an error and returns an empty
    /// string.
    /// </summary>
    string PickRandomLevel()
    {
        List<string> possibles = new List<string>();
        switch (size)
        {
            case 1:
                possibles.AddRange(GetFilesInFolder("Small"));
                break;
            case 2:
                possibles.AddRange(GetFilesInFolder("Medium"));
                break;
            case 3:
                possibles.AddRange(GetFilesInFolder("Large"));
                break;
            default:
                Debug.LogError("Shouldn't be picking a random level with Chosen Maze");
                break;
        }
        if (possibles.Count <= 0)
        {
            Debug.LogError("No possible levels found");
            return "";
        }

        // The integer Random.Range excludes its upper bound, so the index always lands inside the
        // list.
        int index = Random.Range(0, possibles.Count);
        return possibles[index];
    }

    List<string> GetFilesInFolder(string folder)
    {
        List<string> puzzles = new List<string>();
        TextAsset[] files = Resources.LoadAll<TextAsset>("Maps/" + folder);
        foreach (TextAsset textAsset in files)
        {
            puzzles.Add(folder + "/" + textAsset.name);
        }

        return puzzles;
    }

    public void Cancel()
    {
        SetSize(previousSize);
    }
}
