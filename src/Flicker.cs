/*
 * Cycles a SpriteRenderer through the frames array, wrapping back to the first frame after the
 * last.
 */
using UnityEngine;

public class Flicker : MonoBehaviour
{
    [SerializeField] private SpriteRenderer renderer;
    [SerializeField] private float fps;
    [SerializeField] private Sprite[] frames;
    
    private int frame;
    private float nextFrame;

    private void Update()
    {
        if(Time.time > nextFrame)
        {
            renderer.sprite = frames[frame];
            frame = (frame + 1) % frames.Length;
            // With fps set to 12, the next frame appears about 0.083 seconds later; nextFrame
            // starts at 0, so the first frame shows on the first Update.
            nextFrame = Time.time + 1 / fps;
        }
    }
}
