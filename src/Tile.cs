/*
 * Chooses which top wall a tile shows from its neighbours; LevelManager reruns this on every tile
 * whenever a tile is added.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

class Tile : MonoBehaviour
{
    public GameObject wall;
    public GameObject wallleft;
    public GameObject wallRight;
    public GameObject wallSeparate;
   
    public void UpdateWalls(List<Vector2> tiles)
    {
        wall.SetActive(false);
        wallleft.SetActive(false);
        wallRight.SetActive(false);
        wallSeparate.SetActive(false);
        
        // A tile with a tile above shows no wall. Otherwise, no side neighbours shows
        // wallSeparate, only a right neighbour shows wallleft, only a left neighbour shows
        // wallRight, and both show the plain wall.
        if (!tiles.Contains(transform.position + Vector3.up))
        {
            if (!tiles.Contains(transform.position + Vector3.left) &&
                !tiles.Contains(transform.position + Vector3.right))
            {
                wallSeparate.SetActive(true);
            }
            
            else if (!tiles.Contains(transform.position + Vector3.left) &&
                tiles.Contains(transform.position + Vector3.right))
            {
                wallleft.SetActive(true);
            }
            else if (tiles.Contains(transform.position + Vector3.left) &&
                     !tiles.Contains(transform.position + Vector3.right))
            {
                wallRight.SetActive(true);
            }
            else
            {
                wall.SetActive(true);
            }
        }
    }
}
