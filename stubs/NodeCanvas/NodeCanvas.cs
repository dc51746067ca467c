// Stand-in for the NodeCanvas package (not the real package): src/ only imports NodeCanvas.Framework and
// NodeCanvas.BehaviourTrees; the graph owners exist, with nothing of theirs called.
namespace NodeCanvas.Framework
{
    /// <summary>A component that runs a graph; src/ calls none of its members.</summary>
    public abstract class GraphOwner : UnityEngine.MonoBehaviour
    {
    }
}

namespace NodeCanvas.BehaviourTrees
{
    public class BehaviourTreeOwner : NodeCanvas.Framework.GraphOwner
    {
    }
}
