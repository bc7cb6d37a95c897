/*
 * Shows and hides the loader panel by toggling its own GameObject.
 */
using UnityEngine;

public class LoaderUI : MonoBehaviour
{
    public void Prepare()
    {
        gameObject.SetActive(true);
    }

    public void FadeOut()
    {
        gameObject.SetActive(false);
    }
}
