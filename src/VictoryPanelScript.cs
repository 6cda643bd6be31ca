/*
 * Shows the reward on the victory panel by activating exactly one of three displays for the given
 * trophy type.
 */
using UnityEngine;
using UnityEngine.UI;

public class VictoryPanelScript : MonoBehaviour
{
    public GameObject noTrophyDisplay;
    public GameObject puzzleTrophyDisplay;
    public GameObject campaignTrophyDisplay;
    public Image puzzleImage;
    public Image campaignImage;
    public Sprite[] campaignTrophySprites;
    public Sprite[] puzzleTrophySprites;

    /// <summary>
    /// For Campaign and Puzzle, id indexes that type's sprite array, so it must be in range; None
    /// changes no image.
    /// </summary>
    public void ShowTreasure(ETrophy type, int id)
    {
        // Any other enum value matches no case and leaves every display as it was.
        switch (type)
        {
            case ETrophy.None:
                noTrophyDisplay.SetActive(true);
                puzzleTrophyDisplay.SetActive(false);
                campaignTrophyDisplay.SetActive(false);
                break;
            case ETrophy.Campaign:
                noTrophyDisplay.SetActive(false);
                puzzleTrophyDisplay.SetActive(false);
                campaignTrophyDisplay.SetActive(true);
                campaignImage.sprite = campaignTrophySprites[id];
                break;
            case ETrophy.Puzzle:
                noTrophyDisplay.SetActive(false);
                puzzleTrophyDisplay.SetActive(true);
                campaignTrophyDisplay.SetActive(false);
                puzzleImage.sprite = puzzleTrophySprites[id];
                break;
        }
    }
}
