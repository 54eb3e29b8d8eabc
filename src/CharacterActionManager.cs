/*
 * Owns one character's logical state, its recorded actions and its per-tick history, and draws it.
 * PlayerInput appends to actionHistory, and TimeManager's Tick calls DoAction once per pass with
 * the current tick index, which runs the recorded move or shot against CurrentState. StateSnapshot
 * then stores a copy, and RestoreState reads it back during a rewind. Moves and hits change only
 * CurrentState, while Update slides the transform toward it and picks the sprite.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class CharacterActionManager : MonoBehaviour
{
    public GameObject moveSoundPrefab;
    public int number;
    public TextMeshPro numberText;
    public GameObject laser;
    public bool isClone;
    public bool hasGun;

    private SpriteRenderer spriteRenderer;
    public CharacterState CurrentState;
    public Sprite notDeadSpriteGun, notDeadSpriteWithoutGun, deadSprite1, deadSprite2;
    
    public List<CharacterAction> actionHistory = new List<CharacterAction>();
    public List<CharacterState> stateHistory = new List<CharacterState>();

    /// <summary>
    /// PlayerInput tests the keys in this order. Only the arrow-key shots have shootingPass set, so
    /// DoAction runs them in the first pass of a tick and the WASD moves in the second.
    /// </summary>
    public static readonly CharacterAction[] actions = {
        new CharacterAction(false, c => c.Move(Vector2.up), KeyCode.W),
        new CharacterAction(false, c => c.Move(Vector2.down), KeyCode.S),
        new CharacterAction(false, c => c.Move(Vector2.right), KeyCode.D),
        new CharacterAction(false, c => c.Move(Vector2.left), KeyCode.A),
        new CharacterAction(true, c => c.Shoot(Vector2.up), KeyCode.UpArrow),
        new CharacterAction(true, c => c.Shoot(Vector2.down), KeyCode.DownArrow),
        new CharacterAction(true, c => c.Shoot(Vector2.right), KeyCode.RightArrow),
        new CharacterAction(true, c => c.Shoot(Vector2.left), KeyCode.LeftArrow),
    };

    /// <summary>
    /// Steps one whole grid unit and steps back if the target is not a tile, so
    /// CurrentState.position only lands on tiles; the sound plays even when the move is undone.
    /// </summary>
    public void Move(Vector3 direction)
    {
        Instantiate(moveSoundPrefab, Vector3.zero, Quaternion.identity);
        this.CurrentState.position += direction.normalized;
        if (!LevelManager.i.tiles.Contains(CurrentState.position))
        {
            CurrentState.position -= direction.normalized;
        }
        if (direction.x != 0) spriteRenderer.flipX = direction.x < 0;
    }

    /// <summary>
    /// Returns every live character on the nearest occupied cell along the ray, or an empty array.
    /// </summary>
    public CharacterActionManager[] GetOtherInPointingDirection(Vector3 direction)
    {
        // Hits on this character, on colliders not tagged Character, on dead targets and on
        // targets within 0.5 of the shooter (its own cell) are dropped; the rest are sorted
        // nearest first.
        var all = Physics2D.RaycastAll(CurrentState.position, direction)
            .Where(t => t.transform != transform && t.collider.tag == "Character")
            .Select(t => t.transform.GetComponent<CharacterActionManager>())
            .Where(t => !t.CurrentState.dead && Vector3.Distance(CurrentState.position, t.CurrentState.position) > 0.5f)
            .OrderBy(t => Vector3.Distance(t.CurrentState.position, CurrentState.position))
            .ToArray();
     
        // Keeps the prefix that shares the nearest target's cell. Example: targets at distances 2,
        // 2 and 3 make i = 2 the first farther one, so the two at distance 2 are returned and the
        // third is shielded.
        for (int i = 1; i < all.Length; i++)
        {
            if (Vector3.Distance(all[0].CurrentState.position, all[i].CurrentState.position) > 0.5f)
            {
                return all.Take(i).ToArray();
            }
        }
        return all;
    }

    /// <summary>
    /// Runs the action recorded for this tick only if the character is alive, its recording is long
    /// enough and the action belongs to the requested pass; true tells Tick that it ran.
    /// </summary>
    public bool DoAction(bool shootingPass, int time)
    {
        if (CurrentState.dead) return false;
        if (actionHistory.Count <= time) return false;
        if (shootingPass != actionHistory[time].shootingPass) return false;
        actionHistory[time].action(this);
        return true;
    }

    /// <summary>
    /// Without a gun nothing happens, not even a laser. Targets are only flagged, so a character
    /// hit in this pass can still fire its own shot in the same pass.
    /// </summary>
    public void Shoot(Vector3 direction)
    {
        if (!hasGun) return;
        
        var hit = GetOtherInPointingDirection(direction);
        if (hit != null)
        {
            foreach (var character in hit)
            {
                if (character != null) character.CurrentState.hasBeenHit = true;
            }
        }
        // The beam ends at the nearest target, or 100 units along the direction when nothing was
        // hit.
        Instantiate(laser).GetComponent<Laser>().Setup(CurrentState.position, hit == null || hit.Length < 1 ? CurrentState.position + direction * 100f : hit[0].CurrentState.position);
    }

    public void Die()
    {
        CurrentState.dead = true;
    }

    /// <summary>
    /// CharacterState is a struct, so this adds a copy that later edits to CurrentState leave
    /// alone; the list index is the tick the state belongs to, with Start recording index 0.
    /// </summary>
    public void StateSnapshot()
    {
        stateHistory.Add(CurrentState);
    }

    /// <summary>
    /// Copies a stored tick back, which can reset dead to false, so a character that died later
    /// moves again after a rewind.
    /// </summary>
    public void RestoreState(int time)
    {
        CurrentState = stateHistory[time];
    }

    void Start()
    {
        CurrentState = new CharacterState(false, false, transform.position);
        StateSnapshot();
        spriteRenderer = GetComponent<SpriteRenderer>();
        // Each new character takes the next spawn number. Higher numbers act first in a tick and
        // draw on top, and only the third and later spawns carry a gun.
        number = TimeManager.charactersSpawned += 1;
        
        if (TimeManager.charactersSpawned == 1)
        {
            Text.I.Show("Sweet, the Time Watch is finally mine. Like stealing candy from a dead scientist. Now to test it.");
        }
        if (TimeManager.charactersSpawned == 2)
        {
            Text.I.Show("Nailed it! ... Wait, that's not supposed to happen. There can't be more than three of me at a time, the world couldn't handle it!");
        }
        if (TimeManager.charactersSpawned == 3)
        {
            Text.I.Show("Shit, the watch keeps resetting after I move ten times. I have to get rid of these clones fast. Good thing I can shoot using the arrow keys.");
        }
        if (TimeManager.charactersSpawned == 4)
        {
            Text.I.Show("Did I just... Well, at least shooting yourself can't be illegal, right?");
        }
        
        hasGun = number >= 3;
    }

    void Update()
    {
        // The transform trails the logical position at 15 units per second; game logic reads
        // CurrentState, not the transform.
        transform.position = Vector3.MoveTowards(transform.position, CurrentState.position, Time.deltaTime * 15f);
        
        if (CurrentState.dead)
        {
            // The flag is rearmed on every living frame, so a character revived by a rewind that
            // dies again replays the animation once.
            if (needToShowDeadAnimation)
            {
                needToShowDeadAnimation = false;
                StartCoroutine("ShowDeadAnimation");
            }
        }
        else
        {
            needToShowDeadAnimation = true;
            spriteRenderer.sprite = hasGun ? notDeadSpriteGun : notDeadSpriteWithoutGun;
        }

        numberText.text = isClone ? number.ToString() : "";
        // Number 1 sorts at 52 with its label at 53, and number 2 at 54 and 55, so newer
        // characters draw over older ones and each label sits just above its own sprite.
        spriteRenderer.sortingOrder = number * 2 + 50;
        numberText.sortingOrder = spriteRenderer.sortingOrder + 1;
        spriteRenderer.color = isClone ? new Color(0.5f, 1f, 1f, 0.8f) : Color.white;
    }

    private bool needToShowDeadAnimation = false;

    /// <summary>
    /// Flickers for 0.3 seconds and ends on deadSprite2, which stays until Update sees the
    /// character alive again.
    /// </summary>
    IEnumerator ShowDeadAnimation()
    {
        spriteRenderer.sprite = deadSprite1;
        yield return new WaitForSeconds(0.1f);
        spriteRenderer.sprite = notDeadSpriteWithoutGun;
        yield return new WaitForSeconds(0.1f);
        spriteRenderer.sprite = deadSprite1;
        yield return new WaitForSeconds(0.1f);
        spriteRenderer.sprite = deadSprite2;
    }
}
