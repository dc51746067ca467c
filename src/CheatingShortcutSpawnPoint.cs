/*
 * Debug shortcut. Pressing key loads the configured scene with the default blackout colour; if
 * that scene is already active, it instead moves the player onto this object and calls
 * SetGridMovement(false, false).
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CheatingShortcutSpawnPoint : MonoBehaviour
{

	public KeyCode key;
	public SceneData scene;

	private void Update()
	{
		if (Input.GetKeyDown(key))
		{
			if (scene.sceneName != SceneManager.GetActiveScene().name)
			{
				SceneLoader.instance.LoadScene(scene, 0, PersistentManager.defaultBlackoutColor);
			} 
			else
			{
				Globals.Player.transform.position = transform.position;
				Globals.Player.grid.SetGridMovement(false, false);
			}
		}
	}
}
