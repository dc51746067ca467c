/*
 * Per-scene setup asset: the scene name, the area's BGM and the mode for loading it, its fade
 * time, and whether the old BGM fades out fully before the new one fades in. It also holds the
 * looping SFX to start, whether the previous scene's loops stop and with what fade, and the
 * prefabs to spawn on the player.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Scene Data")]
public class SceneData : ScriptableObject
{
    public string sceneName;
    [Tooltip(
        "Behaviour when loading a new Audio Data.\n" +
        
        "SYNCHRONIZE IF POSSIBLE: if the new scene BGM is the same that's playing, just keep playing that; " +
        "if it's a different clip, try to synchronize them if possible." +
        
        "ALWAYS PLAY FROM START: always play the BGM from start even if it's the same clip or a synchronizable one." )]
    
    public AudioManager.LOADING_OPTION loadingOptions;
    public BackgroundMusicData areaBGMData;
    public float bgmFadeTime = 1f;
    public bool fadeOutPreviousBGMCompletelyBeforeFadingIn = false;

    public List<SFXSupportData> initialLoopingSFXs;

    public bool stopPreviousSceneLoopingSFXs = true;
    public float stopSFXFadeTime = -1;

    public List<GameObject> prefabsToSpawnOnPlayer;
}
