/*
 * Scrolls a set of UI images to the left. Every time seconds, it moves the next image in turn to a
 * random position, brings it to the front and fades it in from transparent.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackgroundScript : MonoBehaviour
{
    public float speed;
    public float time;
    public Image[] images;
    private int currentImage = 0;
    private float alpha;
    void Start()
    {  
        foreach (var image in images)
        {
            image.gameObject.SetActive(true);
        }

        // The first switch happens after time seconds, then repeats every time seconds.
        InvokeRepeating("NextMap", time, time);
    }

    private void Update()
    {
        foreach (var image in images)
        {
            image.transform.Translate(Vector3.left * Time.deltaTime * speed);
        }

        // Alpha grows by one per second, so the newest image is fully opaque after about one
        // second.
        alpha += Time.deltaTime;
        images[currentImage].color = new Color(255, 255, 255, alpha);
    }

    void NextMap()
    {      
        float randomX = Random.Range(-3097f, 4097f);
        float randomY = Random.Range(-2618f, 2618f);
        // The index wraps, so after the last image the first one is reused.
        currentImage = (currentImage + 1) % images.Length;
        images[currentImage].GetComponent<RectTransform>().localPosition = new Vector2(randomX, randomY);
        images[currentImage].transform.SetAsLastSibling();
        alpha = 0;
        images[currentImage].color = new Color(255, 255, 255, 0);
    }
}
