/*
 * Sets the canvas scale factor to the pixel-perfect camera's pixel ratio once, 0.1 seconds after
 * Start, so the UI scales with the pixel-perfect view.
 */
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

public class CanvasScalerComputeRatio : MonoBehaviour
{
    public UnityEngine.UI.CanvasScaler canvasScaler;
    public PixelPerfectCamera ppCamera;

    // Start is called before the first frame update
    void Start()
    {
        Utils.ExecuteDelayed(UpdateScaleFactor, this, 0.1f);
    }

    void UpdateScaleFactor() {
        bool isGroupContext = false;
        canvasScaler.scaleFactor = isGroupContext ? 1 : ppCamera.pixelRatio;

    }


}
