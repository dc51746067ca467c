/*
 * Plays the scripted ending after the Saladino boss fight as a chain of callbacks. StartCutscene
 * builds the actor with looping override sprites, opens dialogueId1 with afterDialogue1, hides the
 * enemy hearts and starts the cutscene music. AfterDialogue1 walks the player to the center while
 * Saladino jumps to the nearest jump-out spawn and walks to its center point, which opens the next
 * dialogue from the collection. After that dialogue Saladino flips, the achievement is awarded,
 * Saladino walks to the bridge, the bridge slides into place, and Saladino crosses before
 * EndCutscene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// WE ASUME THE PLAYER IS ALREADY AT THE CENTER POINT!
/// </summary>
public class SaladinoBossBattleFinalCutscene : InGameCutscene
{
    [Header("SaladinoBossBattleFinalCutscene")]
    public string dialogueId1;
    public UnityEvent afterDialogue1;

    public GameObject Saladino;
    CutsceneActor SaladinoActor;

    [Header("Characters Spawns")]
    public Transform NarwhallaCenterPoint;
    public Transform SaladinoCenterPoint;
    public Transform SaladinoPreBridge;
    public Transform SaladinoPostBridge;
    public List<Transform> SaladinoJumpOutSpawns;

    [Header("Bridge")]
    public GameObject BridgeGameObject;
    public Transform BridgeFinalPoint;
    public float fadeTimeBGM = 2f;
    public Collider2D BridgeDoor;

    [Header("EnemyHearts")]
    public HeartsAnimations EnemyHearts;

    [Header("BGM")] public BackgroundMusicData cutsceneBGM;

    [Header("Saladino Sprite animation")]
    public List<Sprite> saladinoSpritesOverride;

    [Header("Achievement")]
    public string achievementName;

    public override void StartCutscene()
    {
        // SaladinoActor exists only from here on, so every later step must follow StartCutscene.
        SaladinoActor = new CutsceneActor(Saladino);
        SaladinoActor.SetEasySpritesAnimationSprites(saladinoSpritesOverride, true);

        StartDialogue(dialogueId1, afterDialogue1, true);
        EnemyHearts.Disappear();

        AudioManager.PlayBGM(cutsceneBGM, fadeTimeBGM, cutsceneBGM.maxVolume, false, AudioManager.LOADING_OPTION.SYNCHRONIZE_IF_POSSIBLE);
    }

    public void AfterDialogue1()
    {
        MovePlayer(NarwhallaCenterPoint, callback: AfterDialogue1Movement);
        // The player walk and Saladino's jump run in parallel and finish independently.
        var closest = Utils.Nearest(SaladinoJumpOutSpawns, Saladino.transform);
        SaladinoActor.JumpTo(closest.position, callback: MoveSaladinoToCenter);
    }

    void MoveSaladinoToCenter()
    {
        Move(SaladinoActor, SaladinoCenterPoint, callback: TriggerDialogue2);
    }

    void AfterDialogue1Movement()
    {
        player.move.Face(Saladino);
    }

    public void TriggerDialogue2()
    {
        // Faces Saladino again because the player may have arrived while Saladino was still
        // moving.
        player.move.Face(Saladino);
        StartNextDialogue(AfterDialogue2, true);
    }

    public void AfterDialogue2()
    {
        SaladinoActor.Flip();
        SteamAchievementManager.Instance().AwardAchievement(achievementName);
        Move(SaladinoActor, SaladinoPreBridge, callback: CreateBridge);
    }

    void CreateBridge()
    {
        Globals.CameraManager.Shake(3);

        Anims.Move(this, BridgeGameObject.transform.position, BridgeFinalPoint.position,
            1f, false, () =>
            {
                // The door collider is disabled only once the bridge has finished moving, and
                // Saladino crosses one second later.
                BridgeDoor.enabled = false;
                Utils.ExecuteDelayed(MoveSaladinoToEnd, this, 1f);
            }, BridgeGameObject);
    }

    void MoveSaladinoToEnd()
    {
        Move(SaladinoActor, SaladinoPostBridge, callback: EndCutscene);
    }

    public override void EndCutscene()
    {
        base.EndCutscene();

        Globals.Player.SetCutsceneMode(false);
    }
}
