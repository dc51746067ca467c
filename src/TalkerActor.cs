/*
 * Starts its DialogueTrigger on Act when the player faces it, is not in a cutscene and can speak,
 * and only if no other dialogue trigger is active. The interaction indicator appears only while
 * the trigger has new dialogue.
 */
using UnityEngine;


public class TalkerActor : DistanceActor
{
    // --- COMPONENTS ---
    private DialogueTrigger trigger;

    // --- FUNCTIONS ---
    public DialogueTrigger GetTrigger()
    {
        return trigger;
    }

    protected override void Init()
    {
        base.Init();
        ActionType = ActionType.Click;
        // The trigger comes from the same object; Act and the indicator check both depend on it.
        trigger = GetComponent<DialogueTrigger>();
    }

    public override bool Act()
    {
        var player = Globals.Player;
        if(player.isLookingAt(this) && !player.IsCutsceneMode() && player.CanSpeak())
        {
            if(Globals.TextBoxController.actualDialogueTrigger == null || Globals.TextBoxController.actualDialogueTrigger==trigger ) // Para evitar que salte más de un dialogo
            {
                trigger.TriggerDialogue(); // Ejecuta la función que le hayamos programado en antes 
                return true;
            }
        }
        return false;
    }

    internal override void ShowIndicator()
    {
        if(!isThereNewDialogue())
            return;
        base.ShowIndicator();
    }

    private bool isThereNewDialogue()
    {
        return trigger.isThereNewDialogue();
    }
    
}
