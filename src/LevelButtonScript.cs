/*
 * Drives one level-select button. LevelSelectionScript calls Set to hand it its owner, the
 * TempleSelector and its number label. SetUnlocked stores the lock state and drives the animator,
 * and a press loads the level only while the button is unlocked.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelButtonScript : MonoBehaviour
{
    private bool isUnlocked;
    public string levelName;
    public int levelNumber;
    [SerializeField] private Text text;

    [HideInInspector] public LevelSelectionScript levelSelectionScript;
    [SerializeField] private Animator animator;
    [SerializeField] private int temple;
    /// <summary>
    /// Passed on to LoadLevel together with temple; it stays -1 unless set in the Inspector.
    /// </summary>
    [SerializeField] private int trophy = -1;


    private TempleSelector templeSelector;

    public void Set(LevelSelectionScript levelSelection, TempleSelector templeSelector)
    {
        this.levelSelectionScript = levelSelection;
        text.text = levelNumber.ToString();
        this.templeSelector = templeSelector;
    }
    
    public void LoadLevel()
    {
        if (isUnlocked)
        {
            levelSelectionScript.LoadLevel(levelName, levelNumber, temple, trophy);
            animator.SetTrigger("pressed");
            AudioManager.Instance.PlaySFX(SFX.StartLevel);
        }
    }

    public void SetUnlocked(bool isUnlocked)
    {
        this.isUnlocked = isUnlocked;
        animator.SetBool("locked", !isUnlocked);
    }

    public void AnimateUnlock()
    {
        animator.SetTrigger("unlocking");
        // Also switches the selector to this button's temple.
        templeSelector.SetTemple(temple);   
    }
}
