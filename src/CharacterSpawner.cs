/*
 * Lets the player place the next character: a marker moves one tile per WASD press and stays on
 * tiles, and on Space it spawns the character there and removes itself.
 */
using System;
using UnityEngine;

public class CharacterSpawner : MonoBehaviour
{
    public GameObject character;
    
    void Start()
    {
        // The level grows by one tile whenever the spawn count is even when the marker appears.
        if (TimeManager.charactersSpawned % 2 == 0)
        {
            LevelManager.i.AddRandom();
        }
    }

    void Update()
    {
        Vector3 oldPos = transform.position;

        if (Input.GetKeyDown(KeyCode.W)) transform.position += Vector3.up;
        if (Input.GetKeyDown(KeyCode.S)) transform.position += Vector3.down;
        if (Input.GetKeyDown(KeyCode.A)) transform.position += Vector3.left;
        if (Input.GetKeyDown(KeyCode.D)) transform.position += Vector3.right;
        
        if (!LevelManager.i.tiles.Contains(transform.position)) transform.position = oldPos;

        if (Input.GetKeyDown(KeyCode.Space))
        {
            Instantiate(character).transform.position = transform.position;
            Destroy(gameObject);
        }
    }
}
