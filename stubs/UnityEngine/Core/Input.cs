// Stand-in for UnityEngine.Input, KeyCode, Touch and LayerMask: the keyboard and mouse state that the host feeds in
// (a desktop: no touches), and the project's layer names.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only part of Unity's key codes is declared here, each with Unity's number. The mouse queries
    /// below add the button index to Mouse0, so buttons 0 to 2 give Mouse0, Mouse1 and Mouse2.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266,
        KeypadDivide = 267,
        KeypadMultiply = 268,
        KeypadMinus = 269,
        KeypadPlus = 270,
        KeypadEnter = 271,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();

        static Input()
        {
            Engine.EndOfFrame += () =>
            {
                s_Down.Clear();
                s_Up.Clear();
                mouseScrollDelta = Vector2.zero;
            };
        }

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }

        public static int touchCount
        {
            // This is fixed at 0 because the host never feeds in touches, so touches is always
            // empty and GetTouch always throws. Unity reports the touches of a touchscreen here.
            get { return 0; }
        }

        public static Touch[] touches
        {
            get { return new Touch[0]; }
        }

        public static Touch GetTouch(int index)
        {
            throw new ArgumentException("Index out of bounds.");
        }

        public static bool GetKey(KeyCode key)
        {
            return s_Held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_Down.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return s_Up.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return s_Held.Contains(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return s_Down.Contains(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return s_Up.Contains(KeyCode.Mouse0 + button);
        }

        // Côté hôte : une touche ou un bouton de souris enfoncé (down) ou relâché pour l'image suivante.
        public static void SetKey(KeyCode key, bool down)
        {
            if (down && s_Held.Add(key))
            {
                s_Down.Add(key);
            }
            else if (!down && s_Held.Remove(key))
            {
                s_Up.Add(key);
            }
        }

        public static void SetMousePosition(Vector2 position)
        {
            mousePosition = new Vector3(position.x, position.y, 0f);
        }

        public static void AddScroll(float delta)
        {
            mouseScrollDelta += new Vector2(0f, delta);
        }
    }

    public struct LayerMask
    {
        private static readonly Dictionary<string, int> s_Layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }
        };

        private int m_Mask;

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            return new LayerMask { m_Mask = intVal };
        }

        // Côté hôte : les calques nommés dans les réglages du projet (TagManager).
        public static void DefineLayer(int layer, string layerName)
        {
            s_Layers[layerName] = layer;
        }

        public static int NameToLayer(string layerName)
        {
            return s_Layers.TryGetValue(layerName, out int layer) ? layer : -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }
}
