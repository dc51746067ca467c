// Stand-in for Unity's Universal Render Pipeline (not the real package): the post-processing effects a
// volume profile holds (values only, nothing is drawn) and the 2D pixel-perfect camera, which works
// out its whole-number zoom from the screen and its reference resolution.
using UnityEngine.Rendering;

namespace UnityEngine.Rendering.Universal
{
    public sealed class Bloom : VolumeComponent
    {
        public MinFloatParameter intensity = new MinFloatParameter(0f, 0f);
    }

    public sealed class ChromaticAberration : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
    }

    public sealed class FilmGrain : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
    }

    public sealed class LensDistortion : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, -1f, 1f);
    }
}

namespace UnityEngine.Experimental.Rendering.Universal
{
    /// <summary>Keeps a 2D camera at a whole-number zoom of its reference resolution.</summary>
    public class PixelPerfectCamera : MonoBehaviour
    {
        public int assetsPPU = 100;
        public int refResolutionX = 320;
        public int refResolutionY = 180;

        /// <summary>Screen pixels per reference pixel: the largest whole zoom that fits the screen, at least 1.</summary>
        public int pixelRatio => Mathf.Max(1, Mathf.Min(Screen.width / refResolutionX, Screen.height / refResolutionY));
    }
}
