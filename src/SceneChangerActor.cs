/*
 * On Act, starts a scene change through the SceneChanger that must sit on the same object. In the
 * editor it draws a green gizmo from the combined bounds of its colliders and ActDistance.
 */
using UnityEngine;

[RequireComponent(typeof(SceneChanger))]
public class SceneChangerActor : DistanceActor
{
    protected SceneChanger sceneChanger;

    private void Awake()
    {
        // Awake runs before Start calls Init, so sceneChanger is ready by the first Act.
        sceneChanger = GetComponent<SceneChanger>();
    }

    // --- Functions ---
    protected override void Init()
    {
        base.Init();
        // Click is set after the base Init, overriding any inspector value.
        ActionType = ActionType.Click;
    }

    public override bool Act()
    {
        sceneChanger.InitChangeScene();
        return true;
    }

    private void OnDrawGizmos() {
        if (!gizmo)
            return;

        Gizmos.color = Color.green;
        // The extreme starting values are replaced by the first collider's bounds.
        float tminx = 10000;
        float tmaxx = -10000;
        float tmaxy = -10000;
        float tminy = 10000;
        foreach (var collider in additionalColliders)
        {
            tminx = Mathf.Min(collider.bounds.min.x, tminx);
            tminy = Mathf.Min(collider.bounds.min.y, tminy);
            tmaxy = Mathf.Max(collider.bounds.max.y, tmaxy);
            tmaxx = Mathf.Max(collider.bounds.max.x, tmaxx);

        }
        DrawGizmo.SmudgedRectangle(tminx, tmaxx, tmaxy, tminy, ActDistance);
    }
}
