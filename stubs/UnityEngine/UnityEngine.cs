// Stand-in for the Unity engine: no rendering, a scene per client, and only what the game calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 up = new Vector3(0, 1, 0);
        public static Vector3 one = new Vector3(1, 1, 1);

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 operator *(Vector3 a, float d)
        {
            return new Vector3(a.x * d, a.y * d, a.z * d);
        }

        public static bool operator ==(Vector3 a, Vector3 b)
        {
            return Distance(a, b) < 1e-5f;
        }

        public static bool operator !=(Vector3 a, Vector3 b)
        {
            return !(a == b);
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            Vector3 d = a - b;
            return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            float distance = Distance(current, target);
            return distance <= maxDistanceDelta ? target : current + (target - current) * (maxDistanceDelta / distance);
        }

        public override string ToString()
        {
            // Prints up to two decimals with trailing zeros dropped, so a point prints as (-1.73,
            // 0, -3), whereas Unity prints a fixed number of decimals.
            return $"({x:0.##}, {y:0.##}, {z:0.##})";
        }
    }

    public struct Quaternion
    {
        public Vector3 eulerAngles;

        public static Quaternion Euler(float x, float y, float z)
        {
            return new Quaternion { eulerAngles = new Vector3(x, y, z) };
        }
    }

    public struct Color
    {
        public float r, g, b;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
        }

        public override string ToString()
        {
            // Prints r, g and b as given, whereas Unity's Color also has alpha and prints RGBA
            // with three decimals.
            return $"({r}, {g}, {b})";
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
    }

    public struct RaycastHit
    {
        public Transform transform;
    }

    public enum ScaleMode { StretchToFill }

    public class WaitForSeconds
    {
        public float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    // One client's world: its objects, its mouse, and the GUI controls it drew in its last frame.
    public class Scene
    {
        public static Scene current;
        public string name;
        public float time;
        public List<GameObject> objects = new List<GameObject>();
        public Vector3 mousePosition;
        public bool click;
        public List<(bool button, string text, Rect rect)> controls = new List<(bool, string, Rect)>();
        private List<(IEnumerator routine, float until)> routines = new List<(IEnumerator, float)>();
        private List<MonoBehaviour> started = new List<MonoBehaviour>();

        public void Frame()
        {
            current = this;
            time += Time.deltaTime;
            List<MonoBehaviour> behaviours = Object.FindObjectsOfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour b in behaviours.Except(started).ToList())
            {
                started.Add(b);
                b.Call("Start");
            }
            behaviours.ForEach(b => b.Call("Update"));
            var due = routines.Where(r => r.until <= time).ToList();
            routines.RemoveAll(due.Contains);
            due.ForEach(r => Resume(r.routine));
            Draw(behaviours);
            if (click)
            {
                click = false;
                Draw(behaviours);
            }
        }

        // Unity calls OnGUI for the mouse event, then again to repaint.
        private void Draw(List<MonoBehaviour> behaviours)
        {
            controls.Clear();
            behaviours.ForEach(b => b.Call("OnGUI"));
        }

        public void Resume(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                routines.Add((routine, time + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
            }
        }
    }

    public class Object
    {
        public string name;

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Scene.current.objects.Where(o => o.activeSelf).SelectMany(o => o.components).OfType<T>().ToArray();
        }
    }

    public class GameObject : Object
    {
        public List<Component> components = new List<Component>();
        public Transform transform;
        public bool activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Scene.current.objects.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            (component as MonoBehaviour)?.Call("Awake");
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public void SetActive(bool value)
        {
            // Only sets the flag; unlike Unity, it calls no OnEnable or OnDisable and affects no
            // children.
            activeSelf = value;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation;

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 d = worldPosition - position;
            rotation = Quaternion.Euler(0, (float)(Math.Atan2(d.x, d.z) * 180 / Math.PI), 0);
        }
    }

    public class MonoBehaviour : Component
    {
        public void StartCoroutine(IEnumerator routine)
        {
            Scene.current.Resume(routine);
        }

        public void Call(string method)
        {
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
        }
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at an eighth of a second per frame, whereas Unity measures each frame.
        /// </summary>
        public const float deltaTime = 0.125f;
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed 1280 by 720 screen, whereas Unity reports the real window size.
        /// </summary>
        public const int width = 1280;
        public const int height = 720;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            // Writes to standard output with the scene name in front, such as "1: plays intro";
            // Unity's log has no such prefix.
            Console.WriteLine(Scene.current.name + ": " + message);
        }

        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }
    }

    public static class Input
    {
        public static Vector3 mousePosition
        {
            get { return Scene.current.mousePosition; }
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && Scene.current.click;
        }
    }

    public class Texture2D : Object
    {
        public int width, height;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class GUIStyle
    {
        public int fontSize;
    }

    public class GUIText : Component
    {
        public string text;
    }

    public static class GUI
    {
        public static bool Button(Rect position, string text)
        {
            Scene scene = Scene.current;
            scene.controls.Add((true, text, position));
            float x = scene.mousePosition.x, y = Screen.height - scene.mousePosition.y;
            return scene.click && x >= position.x && x < position.x + position.width && y >= position.y && y < position.y + position.height;
        }

        public static bool Button(Rect position, Texture2D image)
        {
            return Button(position, image.name);
        }

        public static void Label(Rect position, string text)
        {
            Scene.current.controls.Add((false, text, position));
        }

        public static void TextArea(Rect position, string text, GUIStyle style = null)
        {
            Label(position, text);
        }

        public static void Box(Rect position, Texture2D image)
        {
        }

        public static void DrawTexture(Rect position, Texture2D image, ScaleMode scaleMode, bool alphaBlend, float imageAspect = 0)
        {
        }
    }

    // Looks straight down on the board; orthographicSize is half the screen's height in world units.
    public class Camera : Component
    {
        public float orthographicSize;

        public static Camera main
        {
            get { return Object.FindObjectOfType<Camera>(); }
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float scale = orthographicSize * 2 / Screen.height;
            Vector3 offset = new Vector3(position.x - Screen.width / 2f, 0, position.y - Screen.height / 2f) * scale;
            return new Ray { origin = transform.position + offset, direction = new Vector3(0, -1, 0) };
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            float scale = Screen.height / (orthographicSize * 2);
            Vector3 offset = position - transform.position;
            return new Vector3(Screen.width / 2f + offset.x * scale, Screen.height / 2f + offset.z * scale, transform.position.y - position.y);
        }
    }

    public class SphereCollider : Component
    {
        public float radius = 0.5f;
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            float nearest = float.MaxValue;
            // Only SphereCollider objects in the current scene are tested, at any distance,
            // whereas Unity's Raycast hits every collider type.
            foreach (SphereCollider collider in Object.FindObjectsOfType<SphereCollider>())
            {
                Vector3 toCentre = collider.transform.position - ray.origin;
                float along = toCentre.x * ray.direction.x + toCentre.y * ray.direction.y + toCentre.z * ray.direction.z;
                float apart = Vector3.Distance(ray.origin + ray.direction * along, collider.transform.position);
                if (along >= 0 && apart <= collider.radius && along < nearest)
                {
                    nearest = along;
                    hitInfo.transform = collider.transform;
                }
            }
            return hitInfo.transform != null;
        }
    }

    public class Material
    {
        public Color color;
    }

    public class Renderer : Component
    {
        public Material material = new Material();
    }

    public class Animator : Component
    {
        public void SetTrigger(string name)
        {
            // Only logs the trigger, such as "Player 2 Hurt", whereas Unity sets an animator
            // parameter.
            Debug.Log(gameObject.name + " " + name);
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public bool loop;

        public void PlayOneShot(AudioClip clip)
        {
            // Logs the clip name instead of playing audio; Play below does the same and adds ",
            // looping" for a looping source.
            Debug.Log("plays " + clip.name);
        }

        public void Play()
        {
            Debug.Log("plays " + clip.name + (loop ? ", looping" : ""));
        }
    }
}
