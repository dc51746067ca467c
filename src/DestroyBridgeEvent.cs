/*
 * Collapses a bridge the first time the player enters the trigger, then starts a boss fight. If
 * the heard flag is not yet set, the player is moved 3 units right and the crumbling sound plays.
 * The particles rise, the bridge is removed, and only then does the dialogue start. If the flag is
 * already set, there is no sound or dialogue, and the fight starts from the player-move callback
 * while also restoring the music directly. Reset runs on load from a checkpoint and restores the
 * bridge, the particles and the trigger collider, so the sequence can play again.
 */
using UnityEngine;

using UnityEngine.Events;

public class DestroyBridgeEvent : MonoBehaviour, Resettable
{
    [Header("Bridge")]
    public GameObject Bridge;
    public GameObject BridgeParticles;
    public Vector3 BridgeParticlesEnd;
    public float BridgeRiseTime;
    public AudioClip BridgeCrumblingSound;

    public DialogueTrigger trigger;

    [Header("Dialogue")]
    public string alreadyHeardDialogueVarName = "alreadyHeardSaladinoPreBossBattleDialogue";
    public string dialogueId;
    public UnityEvent afterDialogue;

    [Header("Collider")]
    public Collider2D ColliderToActivate;

    [Header("Saladino")]
    public BossFightSaladinoController Saladino;
    public HeartsAnimations EnemyHearts;
    /// <summary>
    /// Blocks repeat entries until Reset clears it.
    /// </summary>
    private bool triggeredOnce;
    private Vector3 BridgeParticlesStartPosition;

    public Resettable.WHEN WhenShouldReset()
    {
        return Resettable.WHEN.ON_LOAD_FROM_CHECKPOINT;
    }

    public void Reset()
    {
        triggeredOnce = false;
        BridgeParticles.transform.position = BridgeParticlesStartPosition;
        BridgeParticles.gameObject.SetActive(true);
        Bridge.SetActive(true);
        ColliderToActivate.isTrigger = true;
    }

    void Start()
    {
        // Captured once so Reset can put the particles back where they began.
        BridgeParticlesStartPosition = BridgeParticles.transform.position;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (triggeredOnce)
            return;
        if (!other.isPlayer())
            return;
        triggeredOnce = true;
        Trigger();
    }

    public void Trigger()
    {
        if (Globals.Variables.GetBool(alreadyHeardDialogueVarName))
        {
            Globals.Player.SetCutsceneMode(true);
            new PlayerMoveController.ArtificialMoveBuilder()
            .SetOffset(new Vector2(3, 0))
            .SetCallbackNoParams(() =>
            {
                Globals.Player.SetCutsceneMode(false);
                AfterDialogueEvent();
                AdditionalEventIfDialogueSkipped();
            })
            .Move();
            // Runs alongside the player's move; the bridge collapses with no sound and no
            // dialogue.
            CrumbleBridge(false);
        }
        else
        {
            Globals.Player.SetCutsceneMode(true);
            new PlayerMoveController.ArtificialMoveBuilder()
            .SetOffset(new Vector2(3, 0))
            .Move();
            GetComponent<AudioSource>().PlayOneShot(BridgeCrumblingSound);
            CrumbleBridge(true);
            // Set as soon as the collapse starts, so a checkpoint reload takes the short branch
            // even if the dialogue was never finished.
            Globals.Variables.SetBool(alreadyHeardDialogueVarName, true);
        }
    }

    void CrumbleBridge(bool startDialogue)
    {
        // Both paths remove the bridge when the particle move ends; only the first-time path adds
        // the dialogue.
        var callback = new System.Action(DeactivateBridge);
        if (startDialogue)
            callback = new System.Action(OnBridgeCovered);
        Anims.Move(this, BridgeParticles.transform.localPosition, BridgeParticlesEnd, BridgeRiseTime, true, callback, BridgeParticles.gameObject);
    }

    private void DeactivateBridge()
    {
        BridgeParticles.gameObject.SetActive(false);
        Bridge.SetActive(false);
    }

    private void OnBridgeCovered()
    {
        DeactivateBridge();
        Dialogue.Trigger(dialogueId, trigger, afterDialogue);
    }

    public void AfterDialogueEvent()
    {
        Globals.Player.SetCutsceneMode(false);
        // Turning isTrigger off makes this collider solid for the fight; Reset turns it back into
        // a trigger.
        ColliderToActivate.isTrigger = false;
        EnemyHearts.Appear();
        Saladino.StartTheBattle();
    }

    public void AdditionalEventIfDialogueSkipped()
    {
        DialogueAction.HideAllImages(0.5f);
        var dialogue = GetComponent<DialogueTrigger>();
        // Index 1 needs at least two entries in bgmDatas of this object's own DialogueTrigger,
        // which may differ from the trigger field.
        var bgmData = dialogue.bgmDatas[1];

        AudioManager.PlayBGM(bgmData, 0, bgmData.maxVolume, false, AudioManager.LOADING_OPTION.SYNCHRONIZE_IF_POSSIBLE);
    }
}
