/*
 * Runs three dialogues from dialogueIds in order, so the list needs at least three entries. The
 * static effect and first light appear after the first, the second light fades in after the
 * second, and the scene changes one second after the third.
 */
using System.Collections.Generic;
using UnityEngine;

public class TeaserDemoCutscene : InGameCutscene
{
    [Header("TeaserDemoCutscene")]
    public SceneChanger sceneChanger;
    public GameObject staticEffect_Object;
    public GameObject light1_Object;
    public GameObject light2_Object;
    public List<string> dialogueIds;
    
    protected override void Start()
    {
        base.Start();
        staticEffect_Object.SetActive(false);
        light1_Object.SetActive(false);
        light2_Object.SetActive(false);
    }

    public override void StartCutscene()
    {
        StartDialogue(dialogueIds[0], OnDialogue1End, 0);
    }

    void OnDialogue1End()
    {
        staticEffect_Object.SetActive(true);
        light1_Object.SetActive(true);

        StartDialogue(dialogueIds[1], OnDialogue2End, 1);
    }

    void OnDialogue2End()
    {
        light2_Object.SetActive(true);
        // Alpha is zeroed first so the fade starts from invisible.
        Anims.ChangeAlphaInstant(0, new Anims.Colorable(light2_Object.GetComponent<SpriteRenderer>()));
        Anims.ChangeAlpha(this, light2_Object.GetComponent<SpriteRenderer>(), 0, 1, 2, 0);
        StartDialogue(dialogueIds[2], OnDialogue3End, 1);
    }

    void OnDialogue3End()
    {
        Delay(sceneChanger.InitChangeScene, 1);
    }
}
