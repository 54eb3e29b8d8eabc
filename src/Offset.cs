/*
 * Scrolls a randomly tinted texture on a mesh that follows the camera and rescales to fill the
 * view.
 */
using System;
using UnityEngine;

public class Offset : MonoBehaviour
{
    public Color[] colors = { Color.red, Color.blue, Color.yellow };
    public MeshRenderer meshRenderer;

    private Material material;
    public Vector2 speed;
    private Vector2 offset;
    private Vector3 scale;
    private Vector3 cameraOffset;
    
    private void Awake()
    {
        // Copying the shared material gives each instance its own colour and offset without
        // changing other renderers that use the original.
        material = new Material(meshRenderer.sharedMaterial);
        meshRenderer.sharedMaterial = material;
        Color color = colors[UnityEngine.Random.Range(0, colors.Length)];

        // Only the colour channels are randomised; the material's alpha is kept.
        material.color = new Color(color.r, color.g, color.b, material.color.a);
        speed = new Vector2(UnityEngine.Random.Range(-0.05f, 0.05f), UnityEngine.Random.Range(-0.05f, 0.05f));
        offset = new Vector2(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f));
        scale = transform.localScale;
        cameraOffset = transform.position - Camera.main.transform.position;
        meshRenderer.enabled = true;
    }

    private void Update()
    {
        offset += speed * Time.deltaTime;

        material.SetTextureOffset("_MainTex", offset);

        // Width follows the screen aspect, and both axes scale with the orthographic size times
        // the starting z scale, so the mesh keeps covering the view as LevelManager zooms.
        transform.localScale = new Vector3(Camera.main.orthographicSize * scale.z * ((float) Screen.width / Screen.height), 1, Camera.main.orthographicSize * scale.z);
        transform.position = cameraOffset + Camera.main.transform.position;
    }
}
