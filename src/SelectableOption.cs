/*
 * Base for option widgets whose value is cycled left and right. Each subclass supplies labelled
 * values through initValues and reacts to a choice in onSelected. Start replaces the Inspector
 * triggers with its own: arrow clicks, horizontal Move events on the widget and its title, and
 * submit and cancel on the title. It also registers with the OptionsMenuController and shows the
 * first value. Moving wraps around the list, updates the title, then calls onSelected. Subclasses
 * restore their saved value after base.Start has filled values.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class SelectableOption<T> : Selectable, ISelectableOption
{
    [Header("Selectable Option Fields")]
    public OptionsMenuController optionsController;
    public EventTrigger arrowLeft;
    public EventTrigger arrowRight;
    public EventTrigger titleET;
    public TextMeshProUGUI title;
    public SingleLineLocalizer titleLocalizer;

    /// <summary>
    /// Filled in Start by initValues. The selected setter indexes it, so it must be set before any
    /// index is assigned.
    /// </summary>
    protected KeyValuePair<string, T>[] values;
    private int _selected;

    public abstract void onSelected(int index);
    protected abstract KeyValuePair<string, T>[] initValues();

    /// <summary>
    /// Write-only. Key is used as a localization key when titleLocalizer is set, otherwise as
    /// literal title text. An index outside values throws.
    /// </summary>
    protected int selected
    {
        set
        {
            _selected = value;
            if (titleLocalizer != null)
            {
                titleLocalizer.dialogueKey = values[value].Key;
                titleLocalizer.UpdateText();
            }
            else
            {
                title.text = values[value].Key;
            }
        }
    }

    protected override void Start()
    {
        base.Start();
        if (optionsController == null)
        {
            optionsController = FindObjectOfType<OptionsMenuController>();
        }

        // Clears handlers set in the Inspector so that only the ones added below fire.
        arrowLeft.triggers.Clear();
        arrowRight.triggers.Clear();
        titleET.triggers.Clear();

        var ownTrigger = GetComponent<EventTrigger>();
        if (ownTrigger != null)
        {
            // Keeps the widget's own Cancel entry across the clear. If several Cancel entries
            // exist, only the last one survives.
            EventTrigger.Entry cancelEntry = null;
            foreach (var entry in ownTrigger.triggers)
            {
                if (entry.eventID == EventTriggerType.Cancel)
                {
                    cancelEntry = entry;
                }
            }
            ownTrigger.triggers.Clear();
            if (cancelEntry != null)
            {
                ownTrigger.triggers.Add(cancelEntry);
            }
        }

        optionsController.RegisterSelectableOption(this);
        values = initValues();

        Utils.AddTrigger(arrowRight, EventTriggerType.PointerClick, (BaseEventData e) => {
            Debug.Log("Clicked on ARROW RIGH");
            Move(1);
        });
        Utils.AddTrigger(arrowLeft, EventTriggerType.PointerClick, (BaseEventData e) => {
            Debug.Log("Clicked on ARROW LEFT");
            Move(-1);
        });
        Utils.AddTrigger(gameObject, EventTriggerType.PointerClick, (BaseEventData e) => {
            Debug.Log("Clicked on CENTRAL PIECE");
            OnOptionSelected(e);
        });
        Utils.AddTrigger(ownTrigger, EventTriggerType.Move, (BaseEventData e) => {
            OnMoveFromThis(e);
        });
        Utils.AddTrigger(titleET, EventTriggerType.Move, (BaseEventData e) => {
            OnMoveFromThis(e);
        });
        Utils.AddTrigger(titleET, EventTriggerType.Cancel, (BaseEventData e) => {
            OnOptionDeselected(e);
        });
        Utils.AddTrigger(titleET, EventTriggerType.Submit, (BaseEventData e) => {
            OnOptionDeselected(e);
        });
        Utils.AddTrigger(gameObject, EventTriggerType.Submit, (BaseEventData e) => {
            OnOptionSelected(e);
        });

        // Updates the title only and does not call onSelected, so nothing is applied until a
        // subclass or the user picks a value.
        selected = 0;
    }

    private void Move(int i)
    {
        optionsController.PlayRandomSFX();
        // Wraps around. With 3 values, index 0 moved by -1 gives 2, and index 2 moved by +1 gives
        // 0.
        int last = values.Length - 1;
        int next = _selected + i;
        next = next < 0 ? last : next;
        next = next > last ? 0 : next;
        selected = next;
        onSelected(_selected);
    }

    public void OnOptionSelected(BaseEventData baseEventData)
    {
        optionsController.PlayRandomSFX();
    }

    public void ShowArrows(bool show)
    {
        arrowLeft.gameObject.SetActive(show);
        arrowRight.gameObject.SetActive(show);
    }

    public void OnOptionDeselected(BaseEventData baseEventData)
    {
        EventSystem.current.SetSelectedGameObject(gameObject);
    }

    public void OnMoveFromThis(BaseEventData baseEventData)
    {
        // Only Move triggers call this, and those carry AxisEventData. Up and down directions
        // change nothing.
        var axisEventData = (AxisEventData)baseEventData;
        Debug.Log("Move " + axisEventData.moveDir.ToString());
        if (axisEventData.moveDir == MoveDirection.Left)
        {
            Move(-1);
        }
        else if (axisEventData.moveDir == MoveDirection.Right)
        {
            Move(1);
        }
    }
}
