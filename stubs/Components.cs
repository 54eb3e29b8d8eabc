// Stand-in of the Unity engine for running this game's scripts here; it is not the engine.
// Renderers, UI, audio, input, physics and scenes as plain data: nothing is drawn or heard.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode { None, W, A, S, D, UpArrow, DownArrow, LeftArrow, RightArrow, Space, F11, Escape }

    public class HideInInspector : Attribute { }

    public static class Time
    {
        /// <summary>Each frame is 1/60 s of game time.</summary>
        public static float deltaTime => 1f / 60;
    }

    public static class Input
    {
        /// <summary>True only during the frame in which the host presses the key.</summary>
        public static bool GetKeyDown(KeyCode key) => Engine.keyDown == key;
    }

    public static class Application
    {
        public static void Quit() => Engine.quit = true;
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;

        /// <summary>The scene's camera tagged "MainCamera".</summary>
        public static Camera main => GameObject.FindGameObjectsWithTag("MainCamera").Select(o => o.GetComponent<Camera>()).FirstOrDefault();
    }

    public class Sprite : Object { }

    public class SpriteRenderer : Behaviour
    {
        public Sprite sprite;
        public bool flipX;
        public Color color = Color.white;
        public int sortingOrder;
        public Vector2 size;
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Vector2 mainTextureOffset;

        public Material() { }

        public Material(Material source)
        {
            color = source.color;
            mainTextureOffset = source.mainTextureOffset;
        }

        /// <summary>Only the main texture occurs in the game.</summary>
        public void SetTextureOffset(string name, Vector2 value) => mainTextureOffset = value;
    }

    public class MeshRenderer : Behaviour
    {
        public Material sharedMaterial;
    }

    public class AudioSource : Behaviour
    {
        public float pitch = 1;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class Collider2D : Behaviour { }

    /// <summary>A unit square centred on its object's position.</summary>
    public class BoxCollider2D : Collider2D { }

    public struct RaycastHit2D
    {
        public Transform transform;
        public Collider2D collider;
        public float distance;
    }

    public static class Physics2D
    {
        /// <summary>Every active collider the ray crosses ahead of the origin, the one holding it included, nearest first.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction)
        {
            var hits = new List<RaycastHit2D>();
            foreach (var o in Engine.objects.Where(o => o.activeInHierarchy))
            {
                var collider = o.GetComponent<BoxCollider2D>();
                if (collider == null) continue;
                Vector2 centre = o.transform.position;
                float[] from = { origin.x, origin.y }, along = { direction.x, direction.y }, middle = { centre.x, centre.y };
                float enter = 0, leave = float.MaxValue;
                for (int axis = 0; axis < 2; axis++)
                {
                    if (along[axis] == 0)
                    {
                        if (Math.Abs(from[axis] - middle[axis]) > 0.5f) leave = -1;
                        continue;
                    }
                    float t1 = (middle[axis] - 0.5f - from[axis]) / along[axis], t2 = (middle[axis] + 0.5f - from[axis]) / along[axis];
                    enter = Math.Max(enter, Math.Min(t1, t2));
                    leave = Math.Min(leave, Math.Max(t1, t2));
                }
                if (enter <= leave) hits.Add(new RaycastHit2D { transform = o.transform, collider = collider, distance = enter });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        /// <summary>Takes effect at the end of the frame.</summary>
        public static void LoadScene(string sceneName) => Engine.sceneToLoad = sceneName;

        public static Scene GetActiveScene() => new() { name = Engine.sceneName };
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
    }
}

namespace TMPro
{
    public class TextMeshPro : UnityEngine.Behaviour
    {
        public string text;
        public int sortingOrder;
    }

    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text;
    }
}
