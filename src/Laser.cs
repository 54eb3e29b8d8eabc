/*
 * Draws a short-lived shot beam between two points and removes it after half a second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Laser : MonoBehaviour
{
    private SpriteRenderer spriteRenderer;
    
    /// <summary>
    /// Starts the beam 0.5 units from the shooter, turns it along the shot and shortens it by 0.75.
    /// For example, (0,0) to (3,0) gives angle 0 and width 2.25.
    /// </summary>
    public void Setup(Vector3 from, Vector3 to)
    {
        transform.position = Vector3.MoveTowards(from, to, 0.5f);
        Vector3 direction = to - from;
        var angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
        spriteRenderer.size = new Vector2(Vector3.Distance(from, to) - 0.75f, spriteRenderer.size.y);
    }

    private void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    IEnumerator Start()
    {
        yield return new WaitForSeconds(0.5f);
        Destroy(gameObject);
    }

    void Update()
    {
        
    }
}
