using System;
using UnityEngine;

/// <summary>
/// One key binding. When shootingPass is true, the action runs in the shooting pass of a tick, before
/// any moves.
/// </summary>
public class CharacterAction
{
    public readonly bool shootingPass;
    public readonly KeyCode keycode;
    public readonly Action<CharacterActionManager> action;

    public CharacterAction(bool shootingPass, Action<CharacterActionManager> action, KeyCode keycode)
    {
        this.shootingPass = shootingPass;
        this.keycode = keycode;
        this.action = action;
    }
}
