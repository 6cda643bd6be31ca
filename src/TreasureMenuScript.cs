/*
 * Fills the treasure room with trophies saved in PlayerPrefs and shows details of the one clicked.
 * Each time the menu is enabled it clears old shelves, then adds a trophy for every campaign and
 * puzzle id whose saved count is above zero, five per shelf. Trophy.GetName turns a type and id
 * into the display name.
 */
using UnityEngine;
using UnityEngine.UI;

public class TreasureMenuScript : MonoBehaviour
{
    public GameObject shelfPrefab;
    public GameObject trophyPrefab;
    public Transform container;
    bool loaded;
    int trophies;
    GameObject shelf;

    public Image displayImage;
    public Text displayText;
    public Sprite[] campaignTrophySprite;
    public Sprite[] puzzleTrophySprites;
    public GameObject noTreasureYet;

    private void OnEnable()
    {
        // The placeholder stays visible unless AddTrophy runs at least once.
        noTreasureYet.SetActive(true);
        foreach(Transform oldShelf in container)
        {
            // Destroy is deferred to the end of the frame, so old shelves remain in the container
            // until then.
            Destroy(oldShelf.gameObject);
        }

        trophies = 0;

        for (int i = 0; i < 5; i++)
        {
            // GetInt returns 0 for a missing key, so ids never earned are skipped.
            int count = PlayerPrefs.GetInt("Campaign" + i);
            if(count>0)
                AddTrophy(ETrophy.Campaign, i, count);
        }
        // Resetting the counter makes puzzle trophies start on a new shelf instead of filling the
        // last campaign shelf.
        trophies = 0;

        // Puzzle ids run from 35 down to 0, so higher ids appear first; 36 ids cover 4 sizes times
        // 3 hints times 3 thunder levels.
        for (int i = 35; i >= 0; i--)
        {
            int count = PlayerPrefs.GetInt("Puzzle" + i);
            if(count>0)
                AddTrophy(ETrophy.Puzzle, i, count);
        }
        
    }

    public void AddTrophy(ETrophy type, int id, int count)
    {
        // A new shelf starts at counts 0, 5, 10 and so on; the sixth trophy opens the second
        // shelf.
        if (trophies % 5 == 0)
            shelf = Instantiate(shelfPrefab, container);

        trophies++;

        GameObject trophy = Instantiate(trophyPrefab, shelf.transform);
        trophy.GetComponent<TrophyScript>().Set(type, id, count);

        trophy.GetComponent<Button>().onClick.AddListener(() => SelectTrophy(type, id, count));
        noTreasureYet.SetActive(false);
    }

    public void SelectTrophy(ETrophy type, int id, int count)
    {
        displayImage.color = Color.white;
        // Campaign art is shown 1.5 times as tall as it is wide, and puzzle art is square; only
        // puzzle trophies list their count.
        if (type == ETrophy.Campaign)
        {
            displayText.text = Trophy.GetName(type, id);
            displayImage.sprite = campaignTrophySprite[id];
            displayImage.rectTransform.sizeDelta = new Vector2(displayImage.rectTransform.sizeDelta.x, displayImage.rectTransform.sizeDelta.x * 1.5f);
        }
        else if (type == ETrophy.Puzzle)
        {
            displayText.text = Trophy.GetName(type, id) + "\nCount: " + count;
            displayImage.sprite = puzzleTrophySprites[id];
            displayImage.rectTransform.sizeDelta = new Vector2(displayImage.rectTransform.sizeDelta.x, displayImage.rectTransform.sizeDelta.x);
        }
    }
    
}

public static class Trophy
{
    public static string GetName(ETrophy type, int id)
    {
        if(type == ETrophy.Puzzle)
        {
            // The id packs size + 4 * hint + 12 * thunder; id 23 gives size 3, hint 2 and thunder
            // 1, so "Large, Mixed, Thunder".
            int size = id % 4;
            int hint = (id / 4) % 3;
            int thunder = id / 12;

            string description = "";

            switch (size)
            {
                case 0:
                    description += "Chosen";
                    break;
                case 1:
                    description += "Small";
                    break;
                case 2:
                    description += "Medium";
                    break;
                case 3:
                    description += "Large";
                    break;
            }

            switch (hint)
            {
                case 0:
                    description += ", Arrows";
                    break;
                case 1:
                    description += ", Puddles";
                    break;
                case 2:
                    description += ", Mixed";
                    break;
            }

            // Thunder level 0 adds nothing to the name.
            switch (thunder)
            {
                case 1:
                    description += ", Thunder";
                    break;
                case 2:
                    description += ", Thunderstorm";
                    break;
            }
            return description;
        }
        else
        {
            // Campaign ids 0 to 4 have names; any other id gives an empty string.
            string description = "";
            switch (id)
            {
                case 0:
                    description = "Sirra's Vase";
                    break;
                case 1:
                    description = "Ikesteca's Arrowhead";
                    break;
                case 2:
                    description = "Cohualti's Idol";
                    break;
                case 3:
                    description = "Rahir's Dagger";
                    break;
                case 4:
                    description = "Crown of Qhiztaca,\nthe Cursed King";
                    break;
                default:
                    break;
            }
            return description;
        }
    }
}
