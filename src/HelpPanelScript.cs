/*
 * Shows one help panel at a time: Start hides every panel, ShowPanel hides the panel shown before,
 * shows the chosen index and sets the animator's "open" flag, and Hide only clears that flag.
 */
using System.Collections.Generic;
using UnityEngine;

public class HelpPanelScript : MonoBehaviour
{
    public List<GameObject> helpPanels;
    public Animator animator;
    private int showingPanel;

    private void Start()
    {
        foreach (GameObject go in helpPanels)
        {
            go.SetActive(false);
        }
    }

    public void ShowPanel(int panelNumber)
    {
        helpPanels[showingPanel].SetActive(false);
        helpPanels[panelNumber].SetActive(true);
        showingPanel = panelNumber;

        animator.SetBool("open", true);
    }

    public void Hide()
    {
        animator.SetBool("open", false);
    }
}
