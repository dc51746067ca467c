/*
 * Acts as the menu entry for a volume slider. Clicking or submitting it plays a menu sound, starts
 * the changer's preview and moves selection to the VolumeChanger. Submit or cancel on the changer
 * returns selection here. Start rebuilds this object's EventTrigger list, keeping only a Cancel
 * entry, before adding these handlers.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class VolumeSelectableTitle : Selectable
{
    [Header("Volume Selectable Title Fields")]
    public OptionsMenuController optionsMnuController;

    public VolumeChanger volumeChanger;

    void Start()
    {
        if (optionsMnuController == null)
        {
            optionsMnuController = GameObject.FindObjectOfType<OptionsMenuController>();
        }

        // Remove Triggers for selectable since this class is derived from it
        EventTrigger trigger = GetComponent<EventTrigger>();
        if (trigger != null)
        {
            // If several Cancel entries exist, only the last one found is kept.
            EventTrigger.Entry entryToSave = null;
            foreach(EventTrigger.Entry entry in trigger.triggers)
            {
                if(entry.eventID == EventTriggerType.Cancel)
                {
                    entryToSave = entry;
                }
            }
            trigger.triggers.Clear();
            if (entryToSave != null)
            {
                trigger.triggers.Add(entryToSave);
            }
        }

        // OPTION SELECTED
        // Play sound and schedule actions
        Utils.AddTrigger(gameObject, EventTriggerType.PointerClick,
            delegate (BaseEventData e) { Debug.Log("Clicked on CENTRAL PIECE"); OnOptionSelected(e); });
        Utils.AddTrigger(gameObject, EventTriggerType.Submit, delegate (BaseEventData e) { OnOptionSelected(e); });

        // OPTION DESELECTED
        Utils.AddTrigger(volumeChanger.gameObject, EventTriggerType.Submit, delegate (BaseEventData e) { OnOptionDeselected(e); });
        Utils.AddTrigger(volumeChanger.gameObject, EventTriggerType.Cancel, delegate (BaseEventData e) { OnOptionDeselected(e); });
    }

    //On Options Title Selected
    public void OnOptionSelected(BaseEventData baseEventData)
    {
        optionsMnuController.PlayRandomSFX();
        // For an SFX changer this starts a preview sound that repeats while the changer stays
        // selected, which the next line arranges.
        volumeChanger.OnSelected();
        EventSystem.current.SetSelectedGameObject(volumeChanger.gameObject);
    }

    public void OnOptionDeselected(BaseEventData baseEventData)
    {
        Debug.Log("On Option Deselected of "+gameObject.name);

        EventSystem.current.SetSelectedGameObject(gameObject);
    }

}
