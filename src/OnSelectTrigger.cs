/*
 * Relays UI selection and deselection of this object to the onSelect and onDeselect events
 * assigned in the inspector, and logs the object's name each time.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class OnSelectTrigger : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    public UnityEvent onSelect;
    public UnityEvent onDeselect;

    public void OnSelect(BaseEventData eventData)
    {
        Debug.Log("On Select : " + gameObject.name);
        onSelect.Invoke();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        Debug.Log("On Deselect : " + gameObject.name);
        onDeselect.Invoke();
    }

}
