using UnityEngine;
using UnityEngine.Events;

public class SceneChanger : MonoBehaviour
{
    public SceneData sceneData;
    [Tooltip("Reload the scene even if the target sceneData is the same scene opened right now.")]
    public bool alwaysReloadScene = false;
    public float BlackoutTime;
    public Color BlackoutColor = PersistentManager.defaultBlackoutColor;

    public UnityEvent BeforeChangeScene;

    public int spawnPointIndex = -1;

    public virtual void InitChangeScene()
    {
        // Ignores requests while any load is running, so repeated triggers start only one
        // transition.
        if (SceneLoader.isLoading)
        {
            return;
        }
        Globals.Player?.SetCutsceneMode(true);
        Globals.ChangeScreenOverlay(BlackoutColor, BlackoutTime);
        // Fires after the same delay LoadSceneWithFade waits before it starts loading; scheduled
        // first, it runs just before the scene state is captured and the load starts.
        Utils.ExecuteDelayed(() =>
        {
            BeforeChangeScene.Invoke();
        }, this, BlackoutTime + 0.5f);
        SceneLoader.instance.LoadSceneWithFade(sceneData, spawnPointIndex, BlackoutColor, BlackoutTime, alwaysReloadScene);
    }

}
