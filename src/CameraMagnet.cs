/*
 * When the player enters this trigger, switches to the locked Cinemachine virtual camera, confines
 * it to the child polygon collider and sizes its dead and soft zones for each lock axis. On exit
 * it goes back to the main virtual camera unless the player is inside another magnet. Two seconds
 * later it clears the confiner if the player is still outside every magnet and no blend is
 * running. Start registers the magnet with the camera manager.
 */
using UnityEngine;
using Cinemachine;
using System.Linq;


public class CameraMagnet : MonoBehaviour
{
    public bool instalock = false;
    public bool lockX = true;
    public bool lockY = true;
    public Collider2D boxCollider;

    public GameObject target;
    private CinemachineVirtualCamera mainVirtualCamera;
    private CinemachineVirtualCamera lockedVirtualCamera;
    private CinemachineConfiner2D vcamConfiner;
    private CinemachineFramingTransposer vcamTransposer;
    private Collider2D collider;
    private PolygonCollider2D magnetConfinerBoundingBox;

    // Start is called before the first frame update
    void Start()
    {
        collider = GetComponent<Collider2D>();
        mainVirtualCamera = Globals.CameraManager.MainVirtualCamera;
        lockedVirtualCamera = Globals.CameraManager.LockedVirtualCamera;
        vcamConfiner = lockedVirtualCamera.GetComponent<CinemachineConfiner2D>();
        vcamTransposer = lockedVirtualCamera.GetCinemachineComponent<CinemachineFramingTransposer>();
        magnetConfinerBoundingBox = GetComponentInChildren<PolygonCollider2D>();
        if(magnetConfinerBoundingBox == null) {
            Debug.LogError("Missing child PolygonCollider2D for CameraMagnet: "+this.name+". Create a child, attach a PolygonCollider2D (NOT a BoxCOllider2D), put it as Trigger and contour the visible area from this CameraMagnet." );
        }
        
        Globals.CameraManager.RegisterMagnet(this);
    }

    private void OnTriggerEnter2D(Collider2D collidee) {
        if (!collidee.isPlayer()) {
            return;
        }

        vcamConfiner.m_BoundingShape2D = magnetConfinerBoundingBox;

        // Coalesce puts the player in place of an unset target.
        Globals.CameraManager.SetCameraTarget(Utils.Coalesce(this.target, Globals.Player.gameObject), CameraManager.LockedVirtualCameraIndex);

        if (lockX) {
            // A dead zone of 2 spans the whole frame, so the camera does not pan along that axis;
            // 0 makes it track exactly.
            vcamTransposer.m_DeadZoneWidth = 2f;
            vcamTransposer.m_SoftZoneWidth = 2f;
        }
        else {
            vcamTransposer.m_DeadZoneWidth = 0;
            vcamTransposer.m_SoftZoneWidth = 0;
        }

        if (lockY) { 
            vcamTransposer.m_DeadZoneHeight = 2;
            vcamTransposer.m_SoftZoneHeight = 2;
        }
        else
        {
            vcamTransposer.m_DeadZoneHeight = 0;
            vcamTransposer.m_SoftZoneHeight = 0;
        }
    }

    void OnTriggerExit2D(Collider2D collidee) {
        if (!collidee.isPlayer()) {
            return;
        }

        //if the player trigger is disabled, do not do anything
        if (!collidee.enabled) {
            return;
        }

        // Stepping out into another magnet keeps the locked camera that magnet has taken.
        if (!Globals.CameraManager.IsPlayerInAnyMagnet())
            Globals.CameraManager.SetActiveVirtualCamera(CameraManager.MainVirtualCameraIndex);

        // The delay gives the blend back to the main camera time to run. The check runs again
        // because the player may have entered another magnet by then.
        Utils.ExecuteDelayed(() => {

            var camerManager = Globals.CameraManager;

            if (!camerManager.IsPlayerInAnyMagnet() && !camerManager.Brain.IsBlending) {
                vcamConfiner.m_BoundingShape2D = null;
            }
        }, this, 2);
    }

    public bool IsPlayerInMagnet() {
        var playerPos = (Vector2)Globals.Player.transform.position;
        // Tests the magnet's own trigger collider, not the polygon used by the confiner.
        return collider.OverlapPoint(playerPos);
    }
}
