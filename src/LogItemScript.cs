/*
 * Sets a log entry's icon and shifts it vertically by side: 90 units up for Player, centred for
 * Neutral, 90 down for Monster.
 */
using UnityEngine;
using UnityEngine.UI;

public class LogItemScript : MonoBehaviour
{
    public GameObject imageObject;
    
    public void SetItem(Sprite sprite, ELogSide side)
    {
        imageObject.GetComponent<Image>().sprite = sprite;
        float offset = 90f;
        // Any other ELogSide value leaves the icon's previous position in place.
        switch (side)
        {
            case ELogSide.Player:
                imageObject.transform.localPosition = Vector2.up * offset;
                break;
            case ELogSide.Neutral:
                imageObject.transform.localPosition = Vector2.zero;
                break;
            case ELogSide.Monster:
                imageObject.transform.localPosition = Vector2.down * offset;
                break;
        }
    }
}
