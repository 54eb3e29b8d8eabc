/*
 * Runs the turn loop. Each recorded key press starts Tick, which resolves every shot, applies the
 * deaths, runs every move, records each state and advances the shared tick counter. If the newest
 * character dies, or after ten ticks, all characters become clones and the loop fails, wins or
 * rewinds. GoBack plays the stored states backwards with reversed music, then places a new
 * spawner, so the next character acts alongside the clones' recorded actions.
 */
using System;
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TimeManager : MonoBehaviour
{
    public static TimeManager i;

    public GameObject playerSpawner;
    
    private int currentTime;
    public int TimeBeforeReset => 10;
    public int MovesLeft => TimeBeforeReset - currentTime;

    public static int charactersSpawned;

    /// <summary>
    /// Searched again on every access. Descending spawn number puts the newest character, the one
    /// the player controls, first; Tick, Failure and Win rely on that order.
    /// </summary>
    private CharacterActionManager[] CharactersByActionPriority => GameObject.FindGameObjectsWithTag("Character")
        .Select(g => g.GetComponent<CharacterActionManager>()).OrderByDescending(c => c.number).ToArray();

    public TextMeshProUGUI gameover;
    
    public GameObject laserSoundPrefab;
    
    public int health = 3;
    public TextMeshProUGUI winconditiontext;
    public TextMeshProUGUI congratulationstext;
    public int wincondition = 20;
    public GameObject tut1, tut2;

    void Awake()
    {
        i = this;
        // The static count outlives scene reloads, so it is reset here.
        charactersSpawned = 0;
        gameover.enabled = false;
        congratulationstext.enabled = false;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.F11))
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }

        winconditiontext.text = $"ROUND {charactersSpawned}/{wincondition}";
        tut1.SetActive(charactersSpawned == 1);
        tut2.SetActive(charactersSpawned == 3);
    }

    public bool isTicking = false;

    private void SnapCharacters()
    {
        foreach (var character in CharactersByActionPriority)
        {
            character.transform.position = character.CurrentState.position;
        }
    }
    
    public IEnumerator Tick()
    {
        isTicking = true;
        // Moves the transforms that carry the colliders onto their logical cells, so this tick's
        // raycasts do not hit characters mid-slide.
        SnapCharacters();
        
        var characters = CharactersByActionPriority;
        
        bool shot = false;

        // Every shot resolves before any death, so two characters shooting each other both fire
        // and both die.
        foreach (var character in characters)
        {
            if (character.DoAction(true, currentTime)) shot = true;
        }

        foreach (var character in characters)
        {
            if (character.CurrentState.hasBeenHit)
            {
                character.CurrentState.hasBeenHit = false;
                character.Die();
            }
        }
        
        // The pause lets the laser show before anyone moves.
        if (shot)
        {
            Instantiate(laserSoundPrefab, Vector3.zero, Quaternion.identity);
            yield return new WaitForSeconds(0.4f);
        }
        
        foreach (var character in characters)
        {
            character.DoAction(false, currentTime);
        }

        // After tick t each snapshot lands at index t + 1 of stateHistory, which is the index
        // GoBack restores as it counts down.
        foreach (var character in characters)
        {
            character.StateSnapshot();
        }
        
        currentTime++;
        
        // The newest character comes first; losing it ends the loop early.
        if (characters.First().CurrentState.dead)
        {
            characters.ToList().ForEach(c => c.isClone = true);
            
            yield return Failure();
        }
        else if (currentTime >= TimeBeforeReset)
        {
            characters.ToList().ForEach(c => c.isClone = true);
            // More than three survivors fails the loop; for example, four live characters after
            // tick 10 cost a life.
            if (characters.Where(c => !c.CurrentState.dead).Count() > 3)
            {
                yield return Failure();
            }
            else if (charactersSpawned >= wincondition)
            {
                yield return Win();
            }
            else
            {
                yield return GoBack();
            }
        }
        
        
        isTicking = false;
    }

    public Vector3 GetMarkerPosition()
    {
        // A free tile is one that no character, dead or alive, stands on.
        var positions = LevelManager.i.tiles.Where(t => CharactersByActionPriority.All(c => (Vector2) c.CurrentState.position != t)).ToArray();
        return positions[UnityEngine.Random.Range(0, positions.Length)];
    }

    IEnumerator GoBack()
    {
        StartCoroutine("BackwardSound");
        yield return new WaitForSeconds(0.75f);
        // This is read after the wait, so a character that Failure just destroyed is no longer
        // found.
        var characters = CharactersByActionPriority;
        // Restores one tick every 0.15 seconds; from currentTime 10 that is states 9 down to 0
        // over 1.5 seconds.
        while (currentTime > 0)
        {
            yield return new WaitForSeconds(0.15f);
            currentTime--;
            foreach (var c in characters)
            {
                c.RestoreState(currentTime);
            }
        }

        // History restarts from the tick-0 state while actionHistory is kept, so the clones replay
        // their recorded actions in the next loop.
        foreach (var c in characters)
        {
            c.stateHistory.Clear();
            c.StateSnapshot();
        }

        Instantiate(playerSpawner).transform.position = GetMarkerPosition();
        StartCoroutine("ForwardSound");
    }

    IEnumerator Failure()
    {
        // Each failure costs one life and removes the newest character and its round. With lives
        // left the loop then rewinds; at zero lives the game over text shows and Space reloads the
        // scene.
        health--;
        if (health > 0)
        {
            yield return new WaitForSeconds(0.8f);
            Destroy(CharactersByActionPriority.First().gameObject);
            charactersSpawned--;

            yield return GoBack();
        }
        else
        {
            Destroy(CharactersByActionPriority.First().gameObject);
            charactersSpawned--;
            
            gameover.enabled = true;
            yield return new WaitUntil(() => Input.GetKeyDown(KeyCode.Space));
            
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }
    }

    IEnumerator BackwardSound()
    {
        StopCoroutine("ForwardSound");
        
        // At 4 per second the pitch falls from 1 to -2 in 0.75 seconds, matching GoBack's first
        // wait; a negative pitch plays the music backwards.
        while (Music.I.audioSource.pitch > -2f)
        {
            Music.I.audioSource.pitch -= Time.deltaTime * 4f;
            yield return new WaitForEndOfFrame();
        }
        
        Music.I.audioSource.pitch = -2f;
    }

    IEnumerator ForwardSound()
    {
        StopCoroutine("BackwardSound");
        
        while (Music.I.audioSource.pitch < 1f)
        {
            Music.I.audioSource.pitch += Time.deltaTime * 4f;
            yield return new WaitForEndOfFrame();
        }

        Music.I.audioSource.pitch = 1f;
    }

    /// <summary>
    /// Keeps only the newest character, drawn as a clone, shows the congratulations text and
    /// reloads the scene on Space.
    /// </summary>
    IEnumerator Win()
    {
        CharactersByActionPriority.First().isClone = true;
        
        foreach (var item in CharactersByActionPriority.Skip(1))
        {
            Destroy(item.gameObject);
        }
        congratulationstext.enabled = true;
        yield return new WaitUntil(() => Input.GetKeyDown(KeyCode.Space));
            
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
}
