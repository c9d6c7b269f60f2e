// The inspector's part in the player: what Unity's scene files would hold for the project's components. Scene objects
// are found by type; every other unassigned asset or UI reference gets a blank placeholder named after its field.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DivePlayer
{
    public static class Wiring
    {
        // Taille des tableaux d'objets laisses vides dans l'inspecteur (les index que le code lit restent sous 12).
        private const int ArraySize = 16;
        private static readonly Assembly s_Project = typeof(LoadFile).Assembly;
        private static readonly List<Component> s_SceneObjects = new List<Component>();
        private static Transform s_Prefabs;
        private static Transform s_Placeholders;
        private static readonly Dictionary<string, Object> s_Named = new Dictionary<string, Object>();
        internal static Func<string, GameObject> prefabMaker;

        // Les objets de remplacement portent les composants que le code leur demande.
        static Wiring()
        {
            Engine.missingComponent = (go, type) => Placeable(type) ? Attach(go, type, 1) : null;
            Engine.missingChild = (t, index) =>
            {
                while (t.childCount <= index)
                {
                    Engine.MarkPlaceholder(Ui("Child" + t.childCount, t));
                }
                return t.GetChild(index);
            };
        }

        // Les champs que l'inspecteur laisse vides : le code les remplit en jouant.
        private static readonly HashSet<string> s_Unassigned = new HashSet<string> { "m_SelectedGO" };

        // Les scripts que le code place ou cherche lui-meme sur les objets 3D ne recoivent pas d'objet de remplacement.
        private static readonly Type[] s_Found =
        {
            typeof(FurnitureBehaviour), typeof(MovementBehaviour), typeof(GroupBehaviour), typeof(CloisonParent), typeof(CloisonPart),
            typeof(LabelComponent), typeof(MeshUpdater), typeof(SnapToWall), typeof(UserDataBehaviour), typeof(MIVATIXParent)
        };

        private static bool Placeable(Type type)
        {
            return typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !s_Found.Any(f => f.IsAssignableFrom(type));
        }

        private static Component Attach(GameObject go, Type type, int depth)
        {
            Transform t = go.transform;
            int parts = t.childCount;
            Component c = go.AddComponent(type);
            Complete(c, t);
            // Ni un objet de remplacement ni les parties qu'il prend ici ne retiennent le pointeur : ils ne couvrent pas la vue 3D.
            foreach (Graphic graphic in t.GetComponentsInChildren<Graphic>(true).Where(g => g.transform == t || g.transform.parent == t && g.transform.GetSiblingIndex() >= parts))
            {
                graphic.raycastTarget = false;
            }
            if (c is MonoBehaviour mb && type.Assembly == s_Project)
            {
                Fill(mb, depth);
            }
            return c;
        }

        public static void BeginScene(bool persistent)
        {
            s_SceneObjects.Clear();
            s_Named.Clear();
            GameObject placeholders = new GameObject("Placeholders");
            if (persistent)
            {
                Object.DontDestroyOnLoad(placeholders);
            }
            s_Placeholders = placeholders.transform;
            GameObject root = new GameObject("Prefabs");
            root.SetActive(false);
            s_Prefabs = root.transform;
        }

        // Un objet de la scene, que les champs de son type designent.
        public static T Add<T>(GameObject go) where T : Component
        {
            T c = go.GetComponent<T>() ?? go.AddComponent<T>();
            s_SceneObjects.Add(c);
            return c;
        }

        // Un objet de la scene que les champs de ce nom designent.
        public static GameObject Named(string field, GameObject go)
        {
            s_Named[field.Substring(2).ToLowerInvariant() + "/" + nameof(GameObject)] = go;
            return go;
        }

        public static GameObject Ui(string name, Transform parent, params Type[] components)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            foreach (Type t in components)
            {
                Component c = go.AddComponent(t);
                Complete(c, go.transform);
            }
            return go;
        }

        public static Transform prefabRoot
        {
            get { return s_Prefabs; }
        }

        public static GameObject Prefab(string name, params Type[] components)
        {
            return Ui(name, s_Prefabs, components);
        }

        // Les sous-parties qu'un composant d'interface attend.
        private static void Complete(Component c, Transform t)
        {
            if (c is Selectable && c.GetComponent<Image>() == null)
            {
                c.gameObject.AddComponent<Image>();
            }
            switch (c)
            {
                case Renderer renderer:
                    renderer.sharedMaterial = new Material(Shader.Find("Standard"));
                    break;
                case TMP_InputField input:
                    input.textComponent = Ui("Text", t, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
                    break;
                case InputField input:
                    input.textComponent = Ui("Text", t, typeof(Text)).GetComponent<Text>();
                    break;
                case ScrollRect scroll:
                    scroll.content = (RectTransform)Ui("Content", t).transform;
                    break;
            }
        }

        // Remplit les champs serialises encore vides de tous les scripts du projet sous root.
        public static void Fill(GameObject root)
        {
            foreach (MonoBehaviour mb in root.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (mb.GetType().Assembly == s_Project)
                {
                    Fill(mb, 0);
                }
            }
        }

        private static void Fill(MonoBehaviour mb, int depth)
        {
            for (Type t = mb.GetType(); t != null && t.Assembly == s_Project; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || s_Unassigned.Contains(f.Name))
                    {
                        continue;
                    }
                    object value = f.GetValue(mb);
                    if (value is Object o ? o : value != null)
                    {
                        continue;
                    }
                    object made = Make(f.FieldType, f.Name, mb, depth);
                    if (made != null)
                    {
                        f.SetValue(mb, made);
                    }
                }
            }
            // Le reste comme le serialiseur de Unity le charge : chaines vides, tableaux vides, objets serialisables crees.
            JsonUtility.FromJsonOverwrite("{}", mb);
        }

        private static object Make(Type type, string name, MonoBehaviour ownerScript, int depth)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                return Asset(type, name, ownerScript, depth);
            }
            if (type.IsArray && typeof(Object).IsAssignableFrom(type.GetElementType()) && depth == 0)
            {
                Array array = Array.CreateInstance(type.GetElementType(), ArraySize);
                for (int i = 0; i < ArraySize; i++)
                {
                    array.SetValue(Asset(type.GetElementType(), name + i, ownerScript, depth), i);
                }
                return array;
            }
            return null;
        }

        // Les gestionnaires de la scene qui nomment un objet du meme nom (m_Calendar, calendar) designent le meme objet.
        private static Object Asset(Type type, string name, MonoBehaviour ownerScript, int depth)
        {
            string key = (name.StartsWith("m_") ? name.Substring(2) : name).ToLowerInvariant() + "/" + type.Name;
            bool shared = depth == 0 && s_SceneObjects.Any(c => c && c.transform == ownerScript.transform);
            if (shared && s_Named.TryGetValue(key, out Object known) && known)
            {
                return known;
            }
            Object made = Made(type, name, ownerScript, depth);
            if (shared && made != null)
            {
                s_Named[key] = made;
            }
            return made;
        }

        private static Object Made(Type type, string name, MonoBehaviour ownerScript, int depth)
        {
            Transform owner = ownerScript.transform;
            foreach (Component c in s_SceneObjects)
            {
                if (c && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            if (type == typeof(GameObject) && name.Contains("Prefab") && prefabMaker != null)
            {
                return prefabMaker(name);
            }
            // Un champ d'un autre type que son proprietaire designe d'abord le composant voisin sur le meme objet ; un objet de
            // remplacement n'y prend que les scripts du projet (les deux boutons d'un carrousel sont deux objets).
            Component same = typeof(Component).IsAssignableFrom(type) && !typeof(Transform).IsAssignableFrom(type)
                ? (type.Assembly == s_Project ? owner.GetComponent(type) : owner.GetComponents<Component>().FirstOrDefault(type.IsInstanceOfType)) : null;
            if (same != null && !same.GetType().IsAssignableFrom(ownerScript.GetType()))
            {
                return same;
            }
            // Dans l'interface l'objet de remplacement est un enfant du proprietaire ; ailleurs il est range a part.
            bool ui = owner is RectTransform;
            if (type == typeof(GameObject) || type == typeof(Transform) || type == typeof(RectTransform))
            {
                GameObject blank = Ui(name, ui ? owner : s_Placeholders);
                Engine.MarkPlaceholder(blank);
                return type == typeof(GameObject) ? (Object)blank : blank.transform;
            }
            if (type == typeof(Sprite))
            {
                Texture2D tex = new Texture2D(1, 1);
                Sprite sprite = Sprite.Create(tex, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
                sprite.name = name;
                return sprite;
            }
            if (type == typeof(Texture) || type == typeof(Texture2D))
            {
                return new Texture2D(1, 1) { name = name };
            }
            if (type == typeof(Material))
            {
                return new Material(Shader.Find("Standard")) { name = name };
            }
            if (type == typeof(Shader))
            {
                return Shader.Find(name);
            }
            if (type == typeof(Mesh))
            {
                return new Mesh { name = name };
            }
            if (depth < 2 && Placeable(type))
            {
                GameObject go = Ui(name, ui ? owner : s_Placeholders);
                Engine.MarkPlaceholder(go);
                return Attach(go, type, depth + 1);
            }
            return null;
        }
    }
}
