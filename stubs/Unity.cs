// Stand-in for the Unity engine: components on a game object, keyboard input that the host sets
// for a frame, and IMGUI as a plain text renderer on the console. Not the engine itself.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        public GameObject gameObject { get; internal set; }
    }

    public class GameObject
    {
        private readonly List<MonoBehaviour> _components = new List<MonoBehaviour>();

        public T AddComponent<T>() where T : MonoBehaviour, new() => (T)AddComponent(typeof(T));

        public MonoBehaviour AddComponent(Type type)
        {
            var component = (MonoBehaviour)Activator.CreateInstance(type);
            component.gameObject = this;
            _components.Add(component);
            // The engine calls Awake as soon as the component is added.
            Call(component, "Awake");
            return component;
        }

        /// <summary>
        /// A method no component has is skipped silently. Unity's default SendMessage logs an error
        /// when there is no receiver.
        /// </summary>
        public void SendMessage(string methodName)
        {
            foreach (var component in _components.ToArray())
                Call(component, methodName);
        }

        private static void Call(MonoBehaviour component, string methodName)
        {
            component.GetType()
                .GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?.Invoke(component, null);
        }
    }

    public enum KeyCode
    {
        LeftAlt, RightAlt, LeftControl, RightControl, LeftShift, RightShift,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public static class Input
    {
        // Set by the host for one frame.
        public static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        public static readonly HashSet<KeyCode> PressedDown = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => PressedDown.Contains(key);
    }

    public struct Rect
    {
        /// <summary>
        /// The arguments are dropped in this stub; Unity's Rect stores position and size.
        /// </summary>
        public Rect(float x, float y, float width, float height)
        {
        }
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
    }

    public class TextMesh
    {
        public string text { get; set; }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        /// <summary>
        /// An empty body here; Unity lets the user drag the window by this area.
        /// </summary>
        public static void DragWindow(Rect position)
        {
        }
    }

    public class GUILayoutOption
    {
    }

    public static class GUILayout
    {
        // What the host does to the panel in this frame; null when it does nothing.
        public static float? DraggedTo;
        public static string Clicked;
        public static string Typed;

        // The row between BeginHorizontal and EndHorizontal, printed as one line at its end.
        private static StringBuilder _row;

        private static void Draw(string text)
        {
            if (_row != null)
                _row.Append(text).Append(' ');
            else
                Console.WriteLine(text);
        }

        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text)
        {
            Console.WriteLine($"== {text} ==");
            func(id);
            return screenRect;
        }

        public static void Label(string text, params GUILayoutOption[] options) => Draw(text);

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            Draw($"<slider {leftValue}..{rightValue}: {value}>");
            return DraggedTo ?? value;
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            Draw($"[{text}]");
            return text == Clicked;
        }

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            Draw($"<field: {text}>");
            return Typed ?? text;
        }

        /// <summary>
        /// The width is ignored; Unity's option fixes the element's width.
        /// </summary>
        public static GUILayoutOption Width(float width) => new GUILayoutOption();

        /// <summary>
        /// Space and FlexibleSpace do nothing here; Unity inserts layout space.
        /// </summary>
        public static void Space(float pixels)
        {
        }

        public static void FlexibleSpace()
        {
        }

        public static void BeginHorizontal(params GUILayoutOption[] options) => _row = new StringBuilder();

        public static void EndHorizontal()
        {
            Console.WriteLine(_row);
            _row = null;
        }
    }
}

namespace UnityEngine.UI
{
    public class Text
    {
        public string text { get; set; }
    }
}
