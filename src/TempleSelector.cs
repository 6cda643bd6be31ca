/*
 * Slides a horizontal strip of temple maps to the current temple and hides the arrow button that
 * would leave the range. Next, Previous and SetTemple only change the index; Update eases the
 * strip toward it.
 */
using UnityEngine;

public class TempleSelector : MonoBehaviour
{
    public int templeCount;
    int currentTemple = 0;
    public RectTransform mapScroller;
    float xOffset = 0f;
    float xOffsetSpeed = 0f;
    public float animationTime;

    public GameObject previousButton;
    public GameObject nextButton;

    // Start is called before the first frame update
    void Start()
    {
        if (currentTemple == templeCount - 1)
            nextButton.SetActive(false);
        if (currentTemple == 0)
            previousButton.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        // SmoothDamp eases toward 1500 units left per temple and keeps its velocity in
        // xOffsetSpeed between frames; temple 2 targets x = -3000.
        xOffset = Mathf.SmoothDamp(xOffset, -currentTemple*1500, ref xOffsetSpeed, animationTime);
        mapScroller.localPosition = new Vector2(xOffset, 0f);
    }

    public void Next()
    {
        previousButton.SetActive(true);
        if (currentTemple < templeCount)
        {
            currentTemple++;
            AudioManager.Instance.PlaySFX(SFX.PageSlide);
        }

        if (currentTemple == templeCount - 1)
            nextButton.SetActive(false);
    }

    public void Previous()
    {
        nextButton.SetActive(true);
        if (currentTemple >0)
        {
            currentTemple--;
            AudioManager.Instance.PlaySFX(SFX.PageSlide);
        }

        if (currentTemple == 0)
            previousButton.SetActive(false);
    }

    /// <summary>
    /// Jumps straight to an index with no slide sound; the strip still eases there in Update.
    /// </summary>
    public void SetTemple(int temple)
    {
        currentTemple = temple;
        previousButton.SetActive(temple > 0);
        nextButton.SetActive(temple < templeCount - 1);
    }
}
