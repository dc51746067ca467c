/*
 * Runs one state at a time while isRunning: a newly set state gets StateStart on the next Update,
 * then instant transitions are checked before StateUpdate, and a met one switches state.
 */
using UnityEngine;

public class FSMController : MonoBehaviour
{
    public VariableCollection Variables= new();
    
    private bool shouldStateStart= true;
    public BaseState initialState;
    public BaseState currentState;
    public bool isRunning = false;

    private void Awake()
    {
        currentState = initialState;
        shouldStateStart= true;
    }
    
    public void Update()
    {
        if (currentState == null) return;
        
        if (isRunning)
        {
            if (shouldStateStart)
            {
                shouldStateStart = false;
                currentState.StateStart();
            }
            
            var nextState = currentState.CheckTransitionsForNextState(true);
            
            if (nextState == null)
            {
                currentState.StateUpdate();
            }
            else
            {
                SetCurrentState(nextState);
            }
        }
    }

    internal void SetCurrentState(BaseState endState)
    {
        currentState = endState;
        // Starting is deferred to Update, so a state set while isRunning is false starts once
        // running resumes.
        shouldStateStart = true;
    }
}
