// Stand-in for the FlowCanvas package (not the real package): src/ only imports the namespace; the flow
// script owner exists, with nothing of it called.
namespace FlowCanvas
{
    public class FlowScriptController : NodeCanvas.Framework.GraphOwner
    {
    }
}
