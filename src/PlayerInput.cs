/*
 * Turns one key press for the living, non-clone character into a recorded action and a tick, and
 * ignores input while a tick runs.
 */
using UnityEngine;

public class PlayerInput : MonoBehaviour
{
    public CharacterActionManager manager;
    void Start()
    {
        
    }
    
    void Update()
    {
        if (manager.CurrentState.dead)
            return;
        if (manager.isClone)
            return;

        if (TimeManager.i.isTicking)
        {
            return;
        }

        foreach (var characterAction in CharacterActionManager.actions)
        {
            if (Input.GetKeyDown(characterAction.keycode))
            {
                manager.actionHistory.Add(characterAction);
                // The tick runs as a coroutine on TimeManager, so it keeps going even if Failure
                // destroys this character.
                TimeManager.i.StartCoroutine(TimeManager.i.Tick());
                return;
            }
        }
    }
}
