using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VolcanoStartCutscene : InGameCutscene
{
    [Header("Volcano Start Cutscene")]
    public Transform conversationPoint;

    protected override void Start()
    {
        // Keeps the player held when the scene entry ends, before the delayed start takes him.
        if (StartCutsceneOnStart) SceneAwaker.instance.cutsceneModeOnStart = true;
        base.Start();
    }

    public override void StartCutscene()
    {
        player.SetCutsceneMode(true);
        StartCoroutine(MoveSaladino());
        // Assumes player is already at spawn point.
        var target = conversationPoint.position.SetX(player.transform.position.x).AsV2();
        MovePlayer(target, callback: FaceSaladino);
    }

    void FaceSaladino()
    {
        player.move.Face(gameObject);
    }

    IEnumerator MoveSaladino()
    {
        var actor = new CutsceneActor(gameObject);
        var target = conversationPoint.position.SetX(actor.transform.position.x).AsV2();
        // Saladino moves at 10 units per second, twice the default speed.
        yield return actor.IE_MoveTo(target, 10);
        yield return new WaitForSeconds(1);
        // The dialogue starts a second after Saladino arrives, whether or not the player has
        // finished moving.
        StartDialogue(EndDialogueEvent());
    }
}
