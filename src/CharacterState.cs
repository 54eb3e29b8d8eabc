/*
 * Per-tick character state; as a struct, copies kept in history stay independent.
 */
using UnityEngine;

public struct CharacterState
{
    public bool dead;
    public bool hasBeenHit;
    public Vector3 position;

    public CharacterState(bool dead, bool hasBeenHit, Vector3 position)
    {
        this.dead = dead;
        this.hasBeenHit = hasBeenHit;
        this.position = position;
    }
}
