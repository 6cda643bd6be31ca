/*
 * Runs the level select screen. Awake gathers the child level buttons and gives each one this
 * script and the TempleSelector. SetLastBeatLevel stores an index that OnEnable uses to lock or
 * unlock buttons, and it plays the newest unlock animation once. A button press comes back through
 * LoadLevel, which fades out and starts the level one second later.
 */
using System;
using UnityEngine;

[Serializable]
public class IndexedColor
{
    public int number;
    public Color color;
}

public class LevelSelectionScript : MonoBehaviour
{
    /// <summary>
    /// Follows GetComponentsInChildren's hierarchy order, and that order is the index each button
    /// is unlocked by.
    /// </summary>
    private LevelButtonScript[] buttons = new LevelButtonScript[0];

    private int last;
    private bool dirty;
    [SerializeField] private GameScript gameScript;
    private TempleSelector templeSelector;

    
    private string startingLevelName;
    private int startingLevelNumber;
    private int startingLevelTemple;
    private int startingLevelTrophy;

    public void Awake()
    {
        templeSelector = GetComponentInChildren<TempleSelector>();
        buttons = GetComponentsInChildren<LevelButtonScript>();
        foreach (LevelButtonScript button in buttons)
        {
            button.Set(this, templeSelector);
        }
    }

    private void OnEnable()
    {
        for (int i = 0; i < buttons.Length; i++)
        {
            // Buttons up to and including index last unlock; because last starts at 0, the first
            // button is always open.
            buttons[i].SetUnlocked(i <= last);

            // Clearing dirty here makes the unlock animation play on a single enable only.
            if (dirty && i == last)
            {
                dirty = false;
                buttons[i].AnimateUnlock();
            }
        }
    }

    public void SetLastBeatLevel(int last)
    {
        dirty = true;
        this.last = last;
    }

    public void LoadLevel(string name, int number, int temple, int trophy)
    {
        startingLevelName = name;
        startingLevelNumber = number;
        startingLevelTemple = temple;
        startingLevelTrophy = trophy;
        gameScript.FadeOut();
        // The level parameters wait in fields because Invoke cannot pass arguments to
        // DelayedLoadLevel.
        Invoke(nameof(DelayedLoadLevel), 1f);
    }

    /// <summary>
    /// Invoked by LoadLevel once the fade-out has run.
    /// </summary>
    public void DelayedLoadLevel()
    {
        gameScript.StartLevel(startingLevelName, startingLevelNumber, startingLevelTemple, startingLevelTrophy);
        gameScript.FadeIn();
    }
}
