/*
 * Fires the sibling Animator's "show" trigger whenever this object is enabled.
 */
using UnityEngine;

public class ShowOnEnable : MonoBehaviour
{
    private void OnEnable()
    {
        GetComponent<Animator>().SetTrigger("show");
    }
}
