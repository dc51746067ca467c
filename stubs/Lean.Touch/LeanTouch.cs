// Stand-in for the Lean Touch package (not the real package): src/ only imports the namespace; no touch
// input exists here.
namespace Lean.Touch
{
    /// <summary>The touch manager component; nothing in src/ calls it.</summary>
    public class LeanTouch : UnityEngine.MonoBehaviour
    {
    }
}
