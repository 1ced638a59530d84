/*
 * Drives a legacy Animation component on a map object through named clips. Init starts "Normal",
 * and SetState plays a clip and remembers its AnimationState at a given time. Update chains
 * "MoveForward" into "Turned" and "MoveBackward" back into "Normal" once each clip stops playing.
 */
using UnityEngine;
using System.Collections.Generic;

class AnimatedMapObjectBehaviour : MonoBehaviour
{
    private AnimationState _currrentState;

    private ILogger _logger;

    public AnimatedMapObjectBehaviour() { }

    public void Init(ILogger logger)
    {
        _logger = logger;

        SetState("Normal");
    }

    public void SetState(string state, float time)
    {
        animation.Play(state);

        // If no state has the requested name, the previously remembered state stays current.
        foreach (AnimationState st in animation)
        {
            if (st.name == state)
            {

                _currrentState = st;

                _currrentState.time = time;

                break;
            }
        }
    }

    public void SetState(string state)
    {
        SetState(state, 0.0f);
    }

    private static Dictionary<string, int> sn;

    private void Update()
    {
        if (_currrentState != null)
        {
            switch (_currrentState.name)
            {
                case "MoveForward":
                    if ( animation.IsPlaying("MoveForward")==false){
                        SetState("Turned");
                    }
                    break;
                case "MoveBackward":
                    if (animation.IsPlaying("MoveBackward")==false){
                        SetState("Normal");
                    }
                    break;
            }
        }
    }

    public float CurrentStateTime()
    {
        // Both getters report 0 and an empty name until a state has been set.
        return _currrentState != null ? _currrentState.time : 0.0f;
    }

    public string CurrentState()
    {
        return _currrentState != null ? _currrentState.name : string.Empty;
    }
}
