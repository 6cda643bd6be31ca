/*
 * Appends icons to a scrolling log of player and monster actions. Each Log method creates a log
 * item under the ScrollRect's content, resets its scale, has LogItemScript show a sprite tagged
 * with the acting side, and gives the log a leftward fling. The monster puddle, brick and thunder
 * entries also play a matching sound, and monster moves play a step sound. Clear removes every
 * entry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MovementLoggerScript : MonoBehaviour
{
    /// <summary>
    /// Prefab instantiated for every entry; it must carry a LogItemScript component.
    /// </summary>
    [SerializeField]
    GameObject LogItemPrefab;
    [SerializeField]
    GameObject LogLabelPrefab;
    [SerializeField]
    ScrollRect log;
    [SerializeField]
    [Header("Sprites")]
    Sprite sprMoveUp;
    [SerializeField]
    Sprite sprMoveRight;
    [SerializeField]
    Sprite sprMoveDown;
    [SerializeField]
    Sprite sprMoveLeft;
    [SerializeField]
    Sprite sprWallMoveUp;
    [SerializeField]
    Sprite sprWallMoveRight;
    [SerializeField]
    Sprite sprWallMoveDown;
    [SerializeField]
    Sprite sprWallMoveLeft;
    [SerializeField]
    Sprite sprMonsterMoveUp;
    [SerializeField]
    Sprite sprMonsterMoveRight;
    [SerializeField]
    Sprite sprMonsterMoveDown;
    [SerializeField]
    Sprite sprMonsterMoveLeft;
    [SerializeField]
    Sprite sprMonsterPuddle;
    [SerializeField]
    Sprite sprMonsterBrick;
    [SerializeField]
    Sprite sprWait;
    [SerializeField]
    Sprite sprThunder;

    /// <summary>
    /// wall selects the wall variant of the direction sprite; None or any other value logs the wait
    /// sprite.
    /// </summary>
    public void LogPlayerMove(EDirection direction, bool wall)
    {
        GameObject item = Instantiate(LogItemPrefab);
        item.transform.SetParent(log.content);
        // SetParent keeps world scale, so the item's scale is reset to match the log content.
        item.transform.localScale = Vector3.one;
        LogItemScript itemScript = item.GetComponent<LogItemScript>();
        switch (direction)
        {
            case EDirection.Right:
                itemScript.SetItem(wall ? sprWallMoveRight : sprMoveRight, ELogSide.Player);
                break;
            case EDirection.Down:
                itemScript.SetItem(wall ? sprWallMoveDown : sprMoveDown, ELogSide.Player);
                break;
            case EDirection.Left:
                itemScript.SetItem(wall ? sprWallMoveLeft : sprMoveLeft, ELogSide.Player);
                break;
            case EDirection.Up:
                itemScript.SetItem(wall ? sprWallMoveUp : sprMoveUp, ELogSide.Player);
                break;
            default:
                itemScript.SetItem(sprWait, ELogSide.Player);
                break;
        }

        // A negative x velocity slides the content leftward, so in a left-to-right log the view
        // glides toward the item just appended at the end.
        log.velocity = new Vector2(-4000f, 0f);
    }

    public void LogMonsterPuddle()
    {
        AudioManager.Instance.PlaySFX(SFX.MonsterWaterStep);

        GameObject item = Instantiate(LogItemPrefab);
        item.transform.SetParent(log.content);
        item.transform.localScale = Vector3.one;
        LogItemScript itemScript = item.GetComponent<LogItemScript>();
        itemScript.SetItem(sprMonsterPuddle, ELogSide.Monster);

        log.velocity = new Vector2(-4000f, 0f);
    }

    /// <summary>
    /// Same pattern as the puddle entry, with the wood step sound and brick icon.
    /// </summary>
    public void LogMonsterBrick()
    {
        AudioManager.Instance.PlaySFX(SFX.MonsterWoodStep);

        GameObject item = Instantiate(LogItemPrefab);
        item.transform.SetParent(log.content);
        item.transform.localScale = Vector3.one;
        LogItemScript itemScript = item.GetComponent<LogItemScript>();
        itemScript.SetItem(sprMonsterBrick, ELogSide.Monster);

        log.velocity = new Vector2(-4000f, 0f);
    }

    public void LogMonsterThunder()
    {
        AudioManager.Instance.PlaySFX(SFX.Thunder);

        GameObject item = Instantiate(LogItemPrefab);
        item.transform.SetParent(log.content);
        item.transform.localScale = Vector3.one;
        LogItemScript itemScript = item.GetComponent<LogItemScript>();
        itemScript.SetItem(sprThunder, ELogSide.Monster);

        log.velocity = new Vector2(-4000f, 0f);
    }

    /// <summary>
    /// Logs one monster step. None matches no case, so SetItem is not called, the item keeps the
    /// prefab's own look, and no step sound plays.
    /// </summary>
    public void LogMonsterMove(EDirection direction)
    {
        GameObject item = Instantiate(LogItemPrefab);
        item.transform.SetParent(log.content);
        item.transform.localScale = Vector3.one;
        LogItemScript itemScript = item.GetComponent<LogItemScript>();
        switch (direction)
        {
            case EDirection.Right:
                itemScript.SetItem(sprMonsterMoveRight, ELogSide.Monster);
                break;
            case EDirection.Down:
                itemScript.SetItem(sprMonsterMoveDown, ELogSide.Monster);
                break;
            case EDirection.Left:
                itemScript.SetItem(sprMonsterMoveLeft, ELogSide.Monster);
                break;
            case EDirection.Up:
                itemScript.SetItem(sprMonsterMoveUp, ELogSide.Monster);
                break;

        }
        
        if(direction != EDirection.None)
        {
            AudioManager.Instance.PlaySFX(SFX.MonsterStep);
        }

        log.velocity = new Vector2(-4000f, 0f);
    }

    /// <summary>
    /// Children are collected into a list first and destroyed afterwards, so no destroy call runs
    /// while log.content is being enumerated. Destroy takes effect at the end of the frame, so the
    /// entries still exist until then.
    /// </summary>
    public void Clear()
    {
        List <GameObject> children = new List<GameObject>();
        foreach (Transform child in log.content)
            children.Add(child.gameObject);
        children.ForEach(child => Destroy(child));
    }
}
