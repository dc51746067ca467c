/*
 * Opens the URL stored in link with the platform's URL handler and logs it.
 */
using UnityEngine;


public class GoToLink: MonoBehaviour {

    public string link;

    public void GoTo()
    {
        Application.OpenURL(link);
        Debug.Log("going to " + link);
    }
}
