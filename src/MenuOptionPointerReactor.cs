/*
 * Highlights a menu option's text while the pointer is over it. Start stores the text's color and
 * adds PointerEnter and PointerExit entries to the required EventTrigger at runtime. These entries
 * switch the text between highlightColor and the stored color.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
[RequireComponent(typeof(EventTrigger))]
public class MenuOptionPointerReactor : MonoBehaviour
{
    TextMeshProUGUI textMesh;
    EventTrigger trigger;

    public Color highlightColor;
    Color stdColor;

    // Start is called before the first frame update
    void Start()
    {
        textMesh = GetComponent<TextMeshProUGUI>();
        trigger = GetComponent<EventTrigger>();
        // Captured once, so leaving the option restores the color the text had at Start, even if
        // the color was changed later.
        stdColor = textMesh.color;
        setEventTrigger();


    }

    void setEventTrigger()
    {
        EventTrigger.Entry entryOnPointerOut = new EventTrigger.Entry();
        entryOnPointerOut.eventID = EventTriggerType.PointerExit;
        entryOnPointerOut.callback.AddListener((eventData) => 
        {
            PointerOut();

        }); 
        trigger.triggers.Add(entryOnPointerOut);

        EventTrigger.Entry entryOnPointerIn = new EventTrigger.Entry();
        entryOnPointerIn.eventID = EventTriggerType.PointerEnter;
        entryOnPointerIn.callback.AddListener((eventData) =>
        {
            PointerIn();

        });
        trigger.triggers.Add(entryOnPointerIn);
    }

    public void PointerIn()
    {
        textMesh.color = highlightColor;
    }


    public void PointerOut ()
    {
        textMesh.color = stdColor;
    }
}
