/*
 * Holds the grid of walkable tiles as a static singleton and keeps the camera framing it. Start
 * lays a 3x3 block around the origin, and AddRandom grows it one orthogonal neighbour at a time.
 * Each AddTile spawns a Tile, adds that tile's wall update to a shared callback, then calls every
 * registered tile with the full list. This lets older tiles drop walls that the new tile makes
 * redundant. The camera eases toward a size and centre recomputed from the tile bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LevelManager : MonoBehaviour
{
    public static LevelManager i;
    public GameObject tilePrefab;
    [HideInInspector]
    public List<Vector2> tiles;
    
    [HideInInspector]
    public float minX;
    [HideInInspector]
    public float maxX;
    [HideInInspector]
    public float minY;
    [HideInInspector]
    public float maxY;
    private Action<List<Vector2>> callbackActions;

    private float targetOrthographicSize;
    private Vector3 targetPosition;

    void Start()
    {
        i = this;
        targetOrthographicSize = Camera.main.orthographicSize;
        targetPosition = Camera.main.transform.position;
        AddTile(new Vector2(0, 0));
        AddTile(new Vector2(-1, 0));
        AddTile(new Vector2(1, 0));
        AddTile(new Vector2(0, -1));
        AddTile(new Vector2(-1, -1));
        AddTile(new Vector2(1, -1));
        AddTile(new Vector2(0, 1));
        AddTile(new Vector2(-1, 1));
        AddTile(new Vector2(1, 1));
    }

    /// <summary>
    /// Lerping by deltaTime * 4 each frame closes that fraction of the remaining gap, so the camera
    /// slows as it nears the target.
    /// </summary>
    private void Update()
    {
        Camera.main.orthographicSize = Mathf.Lerp(Camera.main.orthographicSize, targetOrthographicSize,
            Time.deltaTime * 4f);
        Camera.main.transform.position = Vector3.Lerp(Camera.main.transform.position, targetPosition,
            Time.deltaTime * 4f);
    }

    /// <summary>
    /// Picks a random existing tile and a random side, retrying until that neighbour is not yet a
    /// tile, so the new tile always touches the grid.
    /// </summary>
    public void AddRandom()
    {
        bool taken = true;

        Vector2 target = Vector2.zero;
        
        while (taken)
        {
            target = tiles[UnityEngine.Random.Range(0, tiles.Count)];

            switch (UnityEngine.Random.Range(0, 4))
            {
                case 0:
                    target += new Vector2(1, 0);
                    break;
                case 1:
                    target += new Vector2(0, 1);
                    break;
                case 2:
                    target += new Vector2(-1, 0);
                    break;
                case 3:
                    target += new Vector2(0, -1);
                    break;
            }

            taken = false;
            
            if (tiles.Contains(target))
            {
                taken = true;
            }
        }
        
        AddTile(target);
    }

    void AddTile(Vector2 pos)
    {
        tiles.Add(pos);
        callbackActions += Instantiate(tilePrefab, tiles.Last(), Quaternion.identity).GetComponent<Tile>().UpdateWalls;

        // The bounds start at 0 and the origin tile is added first, so they always include the
        // origin.
        if (pos.y > maxY) maxY = pos.y;
        if (pos.y < minY) minY = pos.y;
        if (pos.x > maxX) maxX = pos.x;
        if (pos.x < minX) minX = pos.x;

        // Horizontal extent is divided by 3.3 and vertical by 2, so width drives the zoom less.
        // For the starting 3x3 block, X gives 2/3.3 + 2 ≈ 2.61 and Y gives 2/2 + 2 = 3, so the
        // size is 3.
        float orthographicSizeByX = (Mathf.Abs(minX) + Mathf.Abs(maxX)) / 3.3f + 2f;
        float orthographicSizeByY = (Mathf.Abs(minY) + Mathf.Abs(maxY)) / 2f + 2f;
        targetOrthographicSize = Mathf.Max(orthographicSizeByX, orthographicSizeByY);

        var camPos = Camera.main.transform.position;
        // Centres on the bounds, raised by 0.8 units, and keeps the camera's depth.
        targetPosition = new Vector3((maxX + minX) / 2f, (maxY + minY) / 2f + 0.8f, camPos.z);

        callbackActions?.Invoke(tiles);
    }
}
