/*
 * Plays a fixed night sequence between two actors. Start locks the player, wraps king and queen in
 * CutsceneActor objects and triggers the first dialogue after one second. dialogueIdNumber builds
 * each dialogue id and picks its trigger, while OnDialogueComplete advances it and stages what
 * happens before the next dialogue. That may be a pause, the queen crying and rising, or both
 * actors walking, with the king's arrival starting the fifth dialogue. After the fifth the music
 * and screen fade and goToScene is loaded.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Night scene: five numbered dialogues run in order, each completion calling OnDialogueComplete,
/// and ends with a scene change.
/// </summary>
public class NightDesertRelicCutscene : MonoBehaviour
{
    public SceneData goToScene;

    /// <summary>
    /// Indexed by dialogueIdNumber - 1, so five entries are needed, in dialogue order.
    /// </summary>
    public DialogueTrigger[] dialogueTriggers;
    public UnityEngine.Events.UnityEvent DialogueCompleteEvent;

    public GameObject king;
    public GameObject queen;
    public Transform queenExitPoint;
    public Transform kingStopPoint;

    [Header("Dialogue Ids")]
    public string dialogueIdBase = "Night Desert ";
    /// <summary>
    /// Appended to dialogueIdBase to form each id, so number 3 gives dialogueIdBase followed by
    /// "3".
    /// </summary>
    private int dialogueIdNumber = 1;

    [Header("Animations")]
    public AnimationSpritesAndFrequency queenIdleDownSprites;
    public AnimationSpritesAndFrequency queenCryingSprites;
    public AnimationSpritesAndFrequency queenRaisingSprites;
    public AnimationSpritesAndFrequency queenIdleUpSprites;

    public AnimationSpritesAndFrequency queenWalkingSprites;
    public AnimationSpritesAndFrequency kingWalkingSprites;

    public AnimationSpritesAndFrequency kingIdleSprites;

    [System.Serializable]
    public struct AnimationSpritesAndFrequency
    {
        public System.Collections.Generic.List<Sprite> sprites;
        public bool loop;
        public float frequency;
    }

    CutsceneActor kingActor;
    CutsceneActor queenActor;

    void SetCutsceneActorAnim(CutsceneActor actor, AnimationSpritesAndFrequency data)
    {
        actor.SetEasySpritesAnimationSprites(data.sprites, data.loop);
        actor.SetEasySpritesAnimationFrequency(data.frequency);
    }

    IEnumerator Start()
    {
        var Player = Globals.Player;

        Player.SetCutsceneMode(true);
        Player.move.AllowMovement = false;

        SceneAwaker.instance.cutsceneModeOnStart = true;

        kingActor = new CutsceneActor(king);
        queenActor = new CutsceneActor(queen);

        SetCutsceneActorAnim(kingActor, kingIdleSprites);
        SetCutsceneActorAnim(queenActor, queenCryingSprites);

        yield return new WaitForSeconds(1);
        Dialogue.Trigger(dialogueIdBase + dialogueIdNumber.ToString(), dialogueTriggers[dialogueIdNumber - 1], DialogueCompleteEvent);
    }

    public void OnDialogueComplete()
    {
        // Incremented before the switch, so each case names the dialogue about to start: finishing
        // dialogue 1 gives 2. Values past 6 match no case and do nothing.
        dialogueIdNumber += 1;
        switch (dialogueIdNumber)
        {
            case 2:
                StartCoroutine(PauseAndThenNext(2));
                break;
            case 3:
                StartCoroutine(PauseAndThenNext(2));
                break;
            case 4:
                StartCoroutine(QueenCriesThenRaisesThenTalk());
                break;
            case 5:
                SetCutsceneActorAnim(kingActor, kingWalkingSprites);
                SetCutsceneActorAnim(queenActor, queenWalkingSprites);

                // Only x is kept; y comes from the character so the walk is horizontal, and z stays
                // the point's own.
                queenExitPoint.position = new Vector3(queenExitPoint.position.x, queen.transform.position.y, queenExitPoint.position.z);
                kingStopPoint.position = new Vector3(kingStopPoint.position.x, king.transform.position.y, kingStopPoint.position.z);

                // Only the king's move has a callback, so dialogue 5 waits for the king and not
                // for the queen.
                queenActor.MoveTo(this, queenExitPoint.position, 5);
                kingActor.MoveTo(this, kingStopPoint.position, 3, OnKingStopped);
                break;
            case 6:
                StartCoroutine(OnComplete());
                break;
        }
    }

    /// <summary>
    /// Resets both actors to idle before the next dialogue, which matters after the king's walk.
    /// </summary>
    IEnumerator PauseAndThenNext(float pause)
    {
        yield return new WaitForSeconds(pause);
        SetCutsceneActorAnim(kingActor, kingIdleSprites);
        SetCutsceneActorAnim(queenActor, queenIdleDownSprites);
        Dialogue.Trigger(dialogueIdBase + dialogueIdNumber.ToString(), dialogueTriggers[dialogueIdNumber - 1], DialogueCompleteEvent);
    }

    IEnumerator QueenCriesThenRaisesThenTalk()
    {
        SetCutsceneActorAnim(kingActor, kingIdleSprites);
        SetCutsceneActorAnim(queenActor, queenCryingSprites);
        yield return new WaitForSeconds(2);

        // The queen stays on queenRaisingSprites through dialogue 4; only PauseAndThenNext sets
        // idle again.
        SetCutsceneActorAnim(queenActor, queenRaisingSprites);
        yield return new WaitForSeconds(1);

        Dialogue.Trigger(dialogueIdBase + dialogueIdNumber.ToString(), dialogueTriggers[dialogueIdNumber - 1], DialogueCompleteEvent);

    }

    public void OnKingStopped()
    {
        SetCutsceneActorAnim(kingActor, kingIdleSprites);
        StartCoroutine(PauseAndThenNext(1.5f));
    }

    IEnumerator OnComplete()
    {
        AudioManager.FadeBGM(2);
        yield return new WaitForSeconds(1);
        Debug.Log("Complete");
        Globals.ChangeScreenOverlay(Color.black, 1);
        // The 1.1 second delay outlasts the one-second fade to black, so the load begins on a
        // black screen.
        Utils.ExecuteDelayed(ChangeScene, this, 1.1f);
    }

    void ChangeScene()
    {
        SceneLoader.instance.LoadScene(goToScene, 0, Color.black);
    }

}
