/*
 * Sets one shelf trophy's look. Puzzle trophies get a square image and an "xN" badge when earned
 * more than once, such as "x3"; campaign trophies get an image 1.5 times as tall as it is wide,
 * and their count text is blanked.
 */
using UnityEngine;
using UnityEngine.UI;

public class TrophyScript : MonoBehaviour
{
    public Sprite[] campaignTrophySprites;
    public Sprite[] puzzleTrophySprites;
    public Image image;
    public Text countText;

    public void Set(ETrophy type, int id, int count)
    {
        if (type == ETrophy.Puzzle)
        {
            image.sprite = puzzleTrophySprites[id];
            image.rectTransform.sizeDelta = new Vector2(image.rectTransform.sizeDelta.x, image.rectTransform.sizeDelta.x);
            if (count > 1)
            {
                countText.gameObject.SetActive(true);
                countText.text = "x" + count;
            }
            else
            {
                countText.gameObject.SetActive(false);
            }
        }
        if (type == ETrophy.Campaign)
        {
            image.sprite = campaignTrophySprites[id];
            image.rectTransform.sizeDelta = new Vector2(image.rectTransform.sizeDelta.x, image.rectTransform.sizeDelta.x * 1.5f);
            // Only the text is cleared; the count object's active state is left as the prefab has
            // it.
            countText.text = "";
        }
    }
}
