/*
 * Moves the camera each frame toward a target, then pushes it back from CameraEdge lines so the
 * view stays on the near side of each one. Start targets the player and, if no edges were
 * assigned, collects every CameraEdge in the scene. SetCameraTarget changes the target and lock
 * axes and raises the follow speed for a while. Update returns to walkFollowSpeed once the camera
 * is within 0.05 of its goal.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    private Transform target;

    public float walkFollowSpeed = 100000;
    public float focusFollowSpeed = 5;
    public bool autoConfigureEdges = true;
    public List<CameraEdge> edges = new List<CameraEdge>();

    /// <summary>
    /// -1 means unset; the first Update sets it to walkFollowSpeed.
    /// </summary>
    private float currentFollowSpeed = -1;

    private bool isFocusing;
    private bool isRefocusing;
    public float forceZ = -10;
    private bool lockX;
    private bool lockY;

    void Start() {
        target = Globals.Player.transform;
        if (autoConfigureEdges && edges.Count==0) {
            edges.AddRange(GameObject.FindObjectsOfType<CameraEdge>());
        }
    }

    internal bool IsMagnetizedBy(CameraMagnet cameraMagnet) {
        return cameraMagnet.transform == target;
    }

    // Update is called once per frame
    void Update()
    {
        // Uses the frame's time, so follow speed does not scale with the frame rate.
        float deltaTime = Time.deltaTime;
        if (target == null) {
            target = Globals.Player.transform;
        }
        if (currentFollowSpeed < 0)
            currentFollowSpeed = walkFollowSpeed;

        // Only locked axes keep the target's coordinate; unlocked axes follow the player whatever
        // the target is.
        Vector3 proposed = target.position;
        proposed.z = forceZ;
        if (!lockX) {
            proposed.x = Globals.Player.transform.position.x ;
        }
        if (!lockY) {
            proposed.y = Globals.Player.transform.position.y;
        }

        // The lerp factor speed × deltaTime is clamped to 1, so the default walk speed of 100000
        // snaps straight to the goal.
        transform.position = Vector3.Lerp(transform.position, proposed, currentFollowSpeed*deltaTime);

        if (isFocusing || isRefocusing) {
            
            if (Utils.NearEnough(transform.position, proposed, 0.05f, true)) {
                currentFollowSpeed = walkFollowSpeed;
                isFocusing = isRefocusing = false;
            }
        }

        float finalX = transform.position.x;
        float finalY = transform.position.y;

        // Half of a 382×216 pixel view in world units. With a PPU of 16 this is about 11.94 by
        // 6.75, the smallest distance kept between the camera centre and an edge line.
        Vector2 extremeProjectedToMiddle = new Vector2(382, 216) / (Globals.PPU * 2);

        foreach (CameraEdge edge in edges) {
            Vector2 edgePos = edge.transform.position;

            
            if (edge.vertical) {
                // An edge applies only while the camera's other coordinate lies inside that edge's
                // rect.
                if (finalY.IsBetween(edge.Rect().yMin, edge.Rect().yMax)) {
                    
                    // A camera left of the line is held at least half a view to its left, and one
                    // on the right is held half a view to its right. A camera exactly on the line
                    // is not moved.
                    if (finalX < edgePos.x) {
                        finalX = Mathf.Min(finalX, edgePos.x - extremeProjectedToMiddle.x);
                    }

                    if (finalX > edgePos.x) {
                        finalX = Mathf.Max(finalX, edgePos.x + extremeProjectedToMiddle.x);
                    }
                }
                
            }
            
            if (edge.horizontal) {

                if (finalX.IsBetween(edge.Rect().xMin, edge.Rect().xMax)) {

                    
                    if (finalY < edgePos.y) {
                        finalY = Mathf.Min(finalY, edgePos.y - extremeProjectedToMiddle.y);
                    }

                    if (finalY > edgePos.y) {
                        finalY = Mathf.Max(finalY, edgePos.y + extremeProjectedToMiddle.y);
                    }
                }
            }
        }

        transform.position = new Vector3(finalX, finalY, transform.position.z);
    }

    internal void SetCameraTarget(Transform gameObject, bool lockX, bool lockY, bool instalock=false) {
        this.lockX = lockX;
        this.lockY = lockY;
        // Returning to the player counts as refocusing; any other target counts as focusing. Both
        // end in the same way in Update.
        if(gameObject.CompareTag("Player")) {
            isRefocusing = true;
        }
        else
            this.isFocusing = true;

        // The instalock speed makes the lerp factor 1 at any normal frame rate, so the camera
        // arrives in one frame.
        this.currentFollowSpeed = instalock ? 1000000 : focusFollowSpeed;

        this.target = gameObject;
    }
}
