/*
 * Base for cutscenes that chain dialogues, actor walks and player walks through callbacks. Awake
 * caches the player and, when they are not set in the inspector, takes the DialogueTrigger and
 * DialogueCollection from the same GameObject. Start optionally calls StartCutscene after
 * StartWithDelay seconds. Subclasses implement StartCutscene, and EndCutscene, also reachable
 * through EndDialogueEvent, executes TurnVariable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public abstract class InGameCutscene : MonoBehaviour, IVariableReferencer
{
    [Header("Start")] public bool StartCutsceneOnStart;
    public float StartWithDelay = 1f;

    [Header("Cheat")] public KeyCode cheatKeyCodeInEditor;

    [Header("Default Dialogue")] public DialogueTrigger dialogueTrigger;
    public DialogueCollection dialogueCollection;

    [Header("Change Variable Value")] public VariableChangerAttribute TurnVariable;

    protected PlayerMainController player;

    private void Awake()
    {
        player = Globals.Player;

        if (dialogueTrigger == null)
        {
            // TryGetComponent leaves the field null when the component is missing, so the dialogue
            // helpers need one of the two sources.
            TryGetComponent(out dialogueTrigger);
        }

        if (dialogueCollection == null)
        {
            TryGetComponent(out dialogueCollection);
        }
    }

    protected virtual void Start()
    {
        if (StartCutsceneOnStart)
        {
            Delay(StartCutscene, StartWithDelay);
        }
    }

    public abstract void StartCutscene();

    public virtual void EndCutscene()
    {
        TurnVariable.Exec();
    }

    protected UnityEvent EndDialogueEvent()
    {
        // Wraps EndCutscene in a UnityEvent so it can be handed to the StartDialogue overloads as
        // a callback.
        return Utils.GetUnityEvent(EndCutscene);
    }

    // POSSIBLE COMBINATIONS:
    protected void StartDialogue(UnityEvent callback, bool cutsceneDecidesDialogueMode = false)
    {
        // Uses the trigger's own StrDialogueId; the other overloads name the dialogue explicitly.
        Dialogue.Trigger(dialogueTrigger.StrDialogueId, dialogueTrigger, callback, cutsceneDecidesDialogueMode);
    }

    protected void StartDialogue(string strId, UnityEvent callback, bool cutsceneDecidesDialogueMode = false)
    {
        Dialogue.Trigger(strId, dialogueTrigger, callback, cutsceneDecidesDialogueMode);
    }

    /// <summary>
    /// Starts the dialogue after delay, with cutsceneDecidesDialogueMode passed on.
    /// </summary>
    protected void StartDialogue(string strId, UnityAction callback, float delay, bool cutsceneDecidesDialogueMode = false)
    {
        // The UnityAction is converted to a UnityEvent only when the delay elapses, and the call
        // then goes through the string-id overload.
        Delay(() => StartDialogue(strId, Utils.GetUnityEvent(callback), cutsceneDecidesDialogueMode), delay);
    }

    protected void StartNextDialogue(OnDialogueEnd callback, bool cutsceneDecidesDialogueMode = false)
    {
        // Takes whichever dialogue the collection picks, and sets its mode flag before handing it
        // to the trigger and triggering it.
        var dialogue = dialogueCollection.GetCorrectDialogue();
        dialogue.IsEventDecidingDialogueMode = cutsceneDecidesDialogueMode;
        Debug.Log("setting isevdeciding " + dialogue.IsEventDecidingDialogueMode + " to " + dialogue.Preview());
        dialogueTrigger.SetDialogue(dialogue, false);

        // A null callback leaves the trigger's existing end handler in place rather than clearing
        // it.
        if (callback != null) dialogueTrigger.SetOnDialogueEnd(callback);

        dialogueTrigger.TriggerDialogue();
    }

    protected void Move(CutsceneActor actor, Vector2 target, float unitsPerSecond = 5f, Action callback = null)
    {
        actor.MoveTo(this, target, unitsPerSecond, callback);
    }

    protected void Move(CutsceneActor actor, Transform target, float unitsPerSecond = 5f, Action callback = null)
    {
        // The Transform overloads read the target's position once at call time, so a target that
        // moves afterwards is not followed.
        Move(actor, target.position, unitsPerSecond, callback);
    }

    protected void MovePlayer(Transform target, float unitsPerSecond = 5f, Action callback = null)
    {
        MovePlayer(target.position, unitsPerSecond, callback);
    }

    protected void MovePlayer(Vector2 target, float unitsPerSecond = 5f, Action callback = null)
    {
        // Unlike Move, the player's walk goes through the artificial-move builder, and the
        // callback is run without parameters.
        new PlayerMoveController.ArtificialMoveBuilder()
            .SetTargetPoint(target)
            .SetCallbackNoParams(callback)
            .Move();
    }

    protected void Delay(Action action, float delay)
    {
        Utils.ExecuteDelayed(action, this, delay);
    }

    public List<VariableReference> GetVariableReferences()
    {
        var ret = new List<VariableReference>();

        VariablesVisualizer.AddPlainVariableToList(ret, TurnVariable.VariableName, this);

        return ret;
    }
}
