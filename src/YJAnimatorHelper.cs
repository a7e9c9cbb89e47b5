/*
 * Tells whether the animator's current state matches any of the given state names, checking each
 * in list order and stopping at the first match.
 */
using System.Collections.Generic;
using UnityEngine;

public static class YJAnimatorHelper
{
    public static bool ContainCurrentState(List<string> states, AnimatorStateInfo currentState)
    {
        for (int i = 0; i < states.Count; ++i)
        {
            if (currentState.IsName(states[i]))
            {
                return true;
            }
        }
        return false;
    }
}
