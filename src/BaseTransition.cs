using UnityEngine;

public class BaseTransition : MonoBehaviour
{
    public BaseState EndState;
    public bool WaitForStateEnd = true; // If true, the transition will wait for the current state to end before transitioning. If false, the transition will occur immediately, canceling the current state.
    private FSMController _fsm;

    protected FSMController GetFSM()
    {
        if (_fsm == null)
        {
            // The controller is taken from EndState, so EndState must be set. It is cached after
            // the first lookup.
            _fsm = EndState.FSMController;
        }
        return _fsm;
    }
    
    public virtual bool isMet()
    {
        // Always met. With WaitForStateEnd it acts as the default next state when the state ends;
        // without it, the switch happens on the next Update.
        return true;
    }
}
