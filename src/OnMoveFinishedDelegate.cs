/*
 * Implementers receive a GameObject through OnMoveFinished, which is called whenever the caller
 * decides.
 */
using UnityEngine;

public interface OnMoveFinishedDelegate {
    void OnMoveFinished(GameObject obj);
}
