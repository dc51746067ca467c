using System.Collections.Generic;
using UnityEngine;


public class EnableArea : MonoBehaviour
{

    public List<MonoBehaviour> components;

    /// <summary>
    /// Every listed component is switched on when the player enters this trigger area and switched
    /// off again when the player leaves.
    /// </summary>
    void OnTriggerEnter2D(Collider2D collision) {
        if (collision.isPlayer()) {
            foreach (var component in components) {
                component.enabled = true;
            }
        }
    }


    void OnTriggerExit2D(Collider2D collision) {
        if (collision.isPlayer()) {
            foreach (var component in components) {
                component.enabled = false;
            }
        }
    }
}
