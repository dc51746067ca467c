/*
 * Checks camera behaviour in built scenes and on bare objects. The first test sets up tagged
 * Cinemachine virtual cameras and two overlapping camera magnets, then moves the player so that
 * CameraManager switches between the follow camera and a confined locked camera, shakes the live
 * one and retargets it for a dialogue. The other tests drive a pixel-perfect zoom and the canvas
 * scale tied to it, a CameraFollow held back by a CameraEdge, and a shockwave run by its curves.
 * Each step sets positions or flags, runs the engine for a fixed time and compares positions or
 * values.
 */
using Cinemachine;
using UnityEngine.Experimental.Rendering.Universal;
using Host;
using UnityEngine;
using Xunit;

/// <summary>The virtual camera follows the player, switches in magnet areas, shakes.</summary>
public class CameraTests : GameTest
{
    /// <summary>
    /// The noise component is added before the virtual camera with zero gain, so a shake's rise to
    /// 0.6 and return to 0 can be read. The tag marks the camera's role, and the priority decides
    /// which camera is live by default.
    /// </summary>
    static CinemachineVirtualCamera VCam(string name, string tag, int priority)
    {
        var go = new GameObject(name, typeof(CinemachineBasicMultiChannelPerlin));
        go.tag = tag;
        go.GetComponent<CinemachineBasicMultiChannelPerlin>().m_AmplitudeGain = 0f;
        var vcam = go.AddComponent<CinemachineVirtualCamera>();
        vcam.Priority = priority;
        return vcam;
    }

    [Fact]
    public void TheCameraFollowsThePlayerLocksInAMagnetAndShakes()
    {
        CinemachineVirtualCamera main = null, locked = null;
        PolygonCollider2D bounds = null;
        EngineLoop.BuildScene(() =>
        {
            var globals = Scenes.BuildGameScene(Scenes.Data("Volcano"), Vector2.zero);
            // At priority 20 the main camera outranks the others at 10, so it is live until a
            // magnet switches cameras.
            main = VCam("Main VCam", "MainVirtualCamera", 20);
            main.Follow = globals.player.transform;
            locked = VCam("Locked VCam", "Untagged", 10);
            locked.gameObject.AddComponent<CinemachineConfiner2D>();
            locked.gameObject.AddComponent<CinemachineFramingTransposer>();
            // The locked camera is placed at the first magnet's centre, which is where the view is
            // expected to stay.
            locked.transform.position = new Vector2(20, 0);
            VCam("Game Over VCam", CameraManager.GAME_OVER_VIRTUAL_CAMERA_TAG, 10);

            // This 8 by 8 trigger centred at (20, 0) covers x from 16 to 24.
            var magnet = new GameObject("Magnet", typeof(BoxCollider2D), typeof(CameraMagnet));
            magnet.transform.position = new Vector2(20, 0);
            magnet.GetComponent<BoxCollider2D>().isTrigger = true;
            magnet.GetComponent<BoxCollider2D>().size = new Vector2(8, 8);
            // A 30 by 20 polygon around the magnet; the locked camera's confiner must take this
            // shape while the player is inside and drop it afterwards.
            bounds = Scenes.Object("Bounds", magnet.transform, typeof(PolygonCollider2D)).GetComponent<PolygonCollider2D>();
            bounds.isTrigger = true;
            bounds.points = new[] { new Vector2(-15, -10), new Vector2(15, -10), new Vector2(15, 10), new Vector2(-15, 10) };
            var next = new GameObject("Next Magnet", typeof(BoxCollider2D), typeof(CameraMagnet));
            // Centred at 27, the next magnet covers x from 23 to 31, so the two overlap between 23
            // and 24.
            next.transform.position = new Vector2(27, 0);
            next.GetComponent<BoxCollider2D>().isTrigger = true;
            next.GetComponent<BoxCollider2D>().size = new Vector2(8, 8);
            Scenes.Object("Bounds", next.transform, typeof(PolygonCollider2D)).GetComponent<PolygonCollider2D>().isTrigger = true;
        });
        var camera = Camera.main.transform;
        var player = Globals.Player.transform;
        player.position = new Vector2(3, 2);
        // After 0.1 s the camera is already exactly on the player, so the follow is not damped.
        EngineLoop.Run(0.1f);
        Assert.Equal(new Vector2(3, 2), (Vector2)camera.position);

        // In the magnet the locked camera takes over, confined, and stays put while the player moves.
        player.position = new Vector2(20, 0);
        // 2.2 s leaves time for the switch to the locked camera to finish.
        EngineLoop.Run(2.2f);
        Assert.Same(locked, Globals.CameraManager.GetActiveVirtualCamera());
        Assert.Same(bounds, locked.GetComponent<CinemachineConfiner2D>().m_BoundingShape2D);
        // The player moves inside the magnet, but the camera must stay at the locked camera's (20,
        // 0).
        player.position = new Vector2(22, 2);
        EngineLoop.Run(0.2f);
        Assert.Equal(new Vector2(20, 0), (Vector2)camera.position);

        // On into an overlapping magnet: it is entered before the first is left, and keeps the locked camera.
        player.position = new Vector2(23.5f, 0);
        // At 23.5 the player is inside both magnets; the step to 28 then leaves the first one.
        EngineLoop.Run(0.2f);
        player.position = new Vector2(28, 0);
        EngineLoop.Run(0.2f);
        Assert.Same(locked, Globals.CameraManager.GetActiveVirtualCamera());

        // The origin is outside both magnets, so the main camera returns and the confiner's shape
        // is cleared.
        player.position = Vector2.zero;
        EngineLoop.Run(2.2f);
        Assert.Same(main, Globals.CameraManager.GetActiveVirtualCamera());
        Assert.Equal(Vector2.zero, (Vector2)camera.position);
        Assert.Null(locked.GetComponent<CinemachineConfiner2D>().m_BoundingShape2D);

        // A hit shakes the live camera for the level's time.
        Globals.CameraManager.Shake(2);
        // Right after Shake(2) the main camera's noise gain is 0.6, and it is back to 0 within
        // 0.25 s.
        var noise = main.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
        Assert.Equal(0.6f, noise.m_AmplitudeGain);
        EngineLoop.Run(0.25f);
        Assert.Equal(0f, noise.m_AmplitudeGain);

        // A dialogue points the locked camera at someone else; the reset goes back to the player.
        var npc = new GameObject("NPC");
        // Retargeting moves the view to the locked camera following the NPC; the reset below gives
        // the main camera back.
        Globals.CameraManager.SetCameraTarget(npc);
        Assert.Same(locked, Globals.CameraManager.GetActiveVirtualCamera());
        Assert.Same(npc.transform, locked.Follow);
        Globals.CameraManager.ResetCameraTarget();
        Assert.Same(main, Globals.CameraManager.GetActiveVirtualCamera());
    }

    [Fact]
    public void PixelPerfectCamerasZoomBackAndForthAndScaleTheCanvas()
    {
        var go = new GameObject("Camera", typeof(Camera), typeof(PixelPerfectCamera));
        var camera = go.GetComponent<Camera>();
        // With a starting size of 3, the canvas scale factor of 6 below is read after 0.2 s.
        camera.orthographicSize = 3f;
        var zoom = go.AddComponent<PixelPerfectZoomCamera>();
        var canvas = new GameObject("Canvas", typeof(UnityEngine.UI.CanvasScaler)).GetComponent<UnityEngine.UI.CanvasScaler>();
        var ratio = canvas.gameObject.AddComponent<CanvasScalerComputeRatio>();
        ratio.canvasScaler = canvas;
        ratio.ppCamera = go.GetComponent<PixelPerfectCamera>();
        EngineLoop.Run(0.2f);
        Assert.Equal(6f, canvas.scaleFactor);

        // Zooming turns the pixel-perfect camera off and moves the size toward 5.0625, which is
        // 2.0625 above 3. After 1.5 s in 0.1 s steps a quarter of that gap is covered, after 1.7 s
        // more the full size is reached, and switching off brings it back to 3.
        zoom.activate = true;
        EngineLoop.Run(1.5f, 0.1f);
        Assert.False(go.GetComponent<PixelPerfectCamera>().enabled);
        Assert.Equal(3f + 2.0625f / 4f, camera.orthographicSize, 3);
        EngineLoop.Run(1.7f, 0.1f);
        Assert.Equal(5.0625f, camera.orthographicSize);
        zoom.activate = false;
        EngineLoop.Run(3.2f, 0.1f);
        Assert.Equal(3f, camera.orthographicSize);
    }

    [Fact]
    public void TheFollowCameraTracksThePlayerButKeepsHalfAScreenOffAnEdge()
    {
        CameraFollow follow = null;
        EngineLoop.BuildScene(() =>
        {
            Scenes.BuildGameScene(Scenes.Data("Beach"), Vector2.zero);
            // The follow script is added to the main camera, with an edge at x = 30 marked as not
            // horizontal, so it limits the x position.
            follow = Camera.main.gameObject.AddComponent<CameraFollow>();
            var edge = new GameObject("East Edge").AddComponent<CameraEdge>();
            edge.transform.position = new Vector2(30, 0);
            edge.horizontal = false;
        });
        var player = Globals.Player.transform;
        player.position = new Vector2(3, 4);
        EngineLoop.Step();
        Assert.Equal(new Vector3(3, 4, -10), follow.transform.position);

        // Half of a 382-pixel-wide view at 10 pixels per unit is 19.1 units.
        player.position = new Vector2(25, 4);
        EngineLoop.Step();
        // The player at x = 25 would put the view's right side past the edge, so the camera stops
        // at 30 - 19.1 = 10.9, while y still follows freely.
        Assert.Equal(30f - 19.1f, follow.transform.position.x, 3);
        Assert.Equal(4f, follow.transform.position.y, 3);
    }

    [Fact]
    public void AShockwaveGrowsAndFadesByItsCurvesThenGoes()
    {
        var wave = new GameObject("Shockwave", typeof(SpriteRenderer)).AddComponent<ShockwaveController>();
        wave.duration = 1f;
        // Over a 1 s duration, scale rises linearly from 0 to 1 and alpha falls from 1 to 0. At
        // 0.5 s the alpha reads 0.5 and the x scale reads 5, both to one decimal.
        wave.scaleAnimation = AnimationCurve.Linear(0, 0, 1, 1);
        wave.alphaAnimation = AnimationCurve.Linear(0, 1, 1, 0);
        wave.Shock();
        EngineLoop.Run(0.5f, 0.05f);
        Assert.Equal(5f, wave.transform.localScale.x, 1);
        Assert.Equal(0.5f, wave.GetComponent<SpriteRenderer>().color.a, 1);
        EngineLoop.Run(0.6f, 0.05f);
        // A destroyed Unity object compares as false, so this checks that the shockwave removed
        // itself after its duration.
        Assert.False(wave);
    }
}
