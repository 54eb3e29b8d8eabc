using System;
using UnityEngine;

/// <summary>
/// One key binding. When afterShoot is true, the action runs in the shooting pass of a tick, before
/// any moves.
/// </summary>
public class CharacterAction
{
    public readonly bool afterShoot;
    public readonly KeyCode keycode;
    public readonly Action<CharacterActionManager> action;

    public CharacterAction(bool beforeShoot, Action<CharacterActionManager> action, KeyCode keycode)
    {
        this.afterShoot = beforeShoot;
        this.keycode = keycode;
        this.action = action;
    }
}
