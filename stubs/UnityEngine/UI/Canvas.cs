// Stand-in for UnityEngine.Canvas, RenderMode and CanvasGroup: a screen-space root canvas spans the screen (world x/y = screen pixels).
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        private static readonly List<Canvas> s_Canvases = new List<Canvas>();

        static Canvas()
        {
            Engine.BeforeUpdate += DriveRootCanvases;
        }

        public Canvas()
        {
            s_Canvases.Add(this);
        }

        public RenderMode renderMode { get; set; }

        public bool isRootCanvas
        {
            get
            {
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    if (t.GetComponent<Canvas>() != null)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Here this only re-lays out the root canvases, while Unity's version also runs pending
        /// canvas and layout updates.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
            DriveRootCanvases();
        }

        private static List<Canvas> ScreenRoots()
        {
            s_Canvases.RemoveAll(c => c.m_Destroyed);
            List<Canvas> roots = new List<Canvas>();
            foreach (Canvas c in s_Canvases)
            {
                if (c.m_GameObject != null && c.renderMode != RenderMode.WorldSpace && c.isRootCanvas)
                {
                    roots.Add(c);
                }
            }
            return roots;
        }

        /// <summary>
        /// Every screen-space root is placed so that world x/y equals screen pixels at scale one,
        /// ScreenSpaceCamera roots included. Unity places a camera-space canvas that has a camera
        /// in front of that camera, and scales roots by their scale factor.
        /// </summary>
        private static void DriveRootCanvases()
        {
            foreach (Canvas c in ScreenRoots())
            {
                RectTransform rt = c.transform as RectTransform;
                if (rt == null)
                {
                    continue;
                }
                rt.anchorMin = Vector2.zero;
                rt.anchorMax = Vector2.zero;
                rt.pivot = new Vector2(0.5f, 0.5f);
                rt.sizeDelta = new Vector2(Screen.width, Screen.height);
                rt.localScale = Vector3.one;
                rt.rotation = Quaternion.identity;
                rt.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
            }
        }

        internal static List<Graphic> GraphicsInDrawOrder()
        {
            DriveRootCanvases();
            List<Graphic> drawn = new List<Graphic>();
            foreach (Canvas c in ScreenRoots())
            {
                if (c.m_GameObject.activeInHierarchy)
                {
                    Collect(c.transform, drawn);
                }
            }
            return drawn;
        }

        private static void Collect(Transform t, List<Graphic> into)
        {
            if (!t.gameObject.activeSelf)
            {
                return;
            }
            Canvas canvas = t.GetComponent<Canvas>();
            if (canvas != null && !canvas.enabled)
            {
                return;
            }
            t.gameObject.CollectComponents(into);
            for (int i = 0; i < t.childCount; i++)
            {
                Collect(t.GetChild(i), into);
            }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        private float m_Alpha = 1f;
        private bool m_Interactable = true;
        private bool m_BlocksRaycasts = true;

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = Mathf.Clamp01(value); }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public bool blocksRaycasts
        {
            get { return m_BlocksRaycasts; }
            set { m_BlocksRaycasts = value; }
        }

        internal static bool Allows(Transform from, bool raycast)
        {
            for (Transform t = from; t != null; t = t.parent)
            {
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (g.enabled && !(raycast ? g.m_BlocksRaycasts : g.m_Interactable))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
