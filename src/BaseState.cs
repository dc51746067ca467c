/*
 * Abstract state of a finite state machine, linked to an FSMController found with
 * GetComponentInParent if none is assigned. The controller calls StateStart and StateUpdate, and
 * the BaseTransition components on the same object choose the next state.
 */
using UnityEngine;
using UnityEngine.Serialization;

public abstract class BaseState : MonoBehaviour
{
    [HideInInspector]
    public FSMController FSMController;
    
    private BaseTransition[] _transitions;
    
    
    public abstract void StateStart();
    public abstract bool StateUpdate();

    protected virtual void Awake()
    {
        if (FSMController == null)
        {
            FSMController = GetComponentInParent<FSMController>();
        }
    }

    public BaseTransition[] GetTransitions()
    {
        if (_transitions == null)
        {
            _transitions = GetComponents<BaseTransition>();
        }

        return _transitions;
    }

    public virtual void StateEnd()
    {
        Debug.Log("Ended: "+gameObject.name);
        // If no transition is met, null becomes the current state, and FSMController.Update then
        // does nothing more.
        var nextState = CheckTransitionsForNextState(false);
        FSMController.SetCurrentState(nextState);
    }

    
    /// <summary>
    /// Transitions are tried in component order and the first met one wins; with
    /// instantTransitionsOnly, a met transition that waits for the state to end is skipped and
    /// later ones are still tried.
    /// </summary>
    public BaseState CheckTransitionsForNextState(bool instantTransitionsOnly= false)
    {
        var transitions = GetTransitions();

        foreach(var transition in transitions)
        {
            if (transition.isMet())
            {
                if(!instantTransitionsOnly || !transition.WaitForStateEnd)
                    return transition.EndState;
            }
        }
        
        return null;
    }

    
}
