/*
 * Walks this GameObject to a target chosen by index: a listed Transform's position, a listed
 * point, or a listed offset from where it stands. It then takes the player out of cutscene mode
 * and deactivates the object.
 */
using System.Collections.Generic;
using UnityEngine;

public class ActorMover : MonoBehaviour
{
    // Can be set in editor by world's position...
    // or by different actions in scene's outside.
    public List<Vector2> inputVectors;
    public List<Transform> inputTransforms;

    public CutsceneActor actor;

    private void Start()
    {
        // The actor is built here, so the move methods only work after Start has run.
        actor = new CutsceneActor(gameObject);
    }

    public void MoveToTransformAndDisappear(int index)
    {
        actor.MoveTo(this, inputTransforms[index].position, callback:Disappear);
    }

    public void MoveToVectorAndDisappear(int index)
    {
        actor.MoveTo(this, inputVectors[index], callback: Disappear);
    }

    public void MoveOfOffsetAndDisappear(int index)
    {
        actor.MoveTo(this, transform.position.AsV2() + inputVectors[index], callback: Disappear);
    }

    public void Disappear()
    {
        Globals.Player.SetCutsceneMode(false);
        gameObject.SetActive(false);
    }
}
