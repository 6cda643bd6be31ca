using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the level's objective and drives the panel's open/close animation.
/// </summary>
public class ObjectivePanelScript : MonoBehaviour
{
    public Text text;
    public Animator animator;

    public void SetObjective(string objective)
    {
        text.text = objective;
    }

    public void Show()
    {
        animator.SetBool("open", true);
    }

    public void Hide()
    {
        animator.SetBool("open", false);
    }
}
