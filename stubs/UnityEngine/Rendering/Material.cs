// Stand-in for UnityEngine.Material and Shader: a material keeps its shader, named properties, keywords and render
// queue; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        /// <summary>
        /// Any name yields a shader in this stub, created and cached on first request, whereas
        /// Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!s_Shaders.TryGetValue(name, out Shader shader))
            {
                shader = new Shader { name = name };
                s_Shaders[name] = shader;
            }
            return shader;
        }
    }

    public sealed class Material : Object
    {
        private Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        private Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        private Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        private Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();
        private Dictionary<string, Vector2> m_Scales = new Dictionary<string, Vector2>();
        private HashSet<string> m_Keywords = new HashSet<string>();
        private Dictionary<string, string> m_Tags = new Dictionary<string, string>();
        private int m_RenderQueue = -1;
        // Le renderer dont ce materiau est la copie propre (Renderer.material)
        internal Renderer m_Owner;

        public Shader shader { get; set; }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
        }

        public Material(Material source)
        {
            CopyFrom(source);
            name = source.name;
        }

        private void CopyFrom(Material source)
        {
            shader = source.shader;
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
            m_Floats = new Dictionary<string, float>(source.m_Floats);
            m_Textures = new Dictionary<string, Texture>(source.m_Textures);
            m_Offsets = new Dictionary<string, Vector2>(source.m_Offsets);
            m_Scales = new Dictionary<string, Vector2>(source.m_Scales);
            m_Keywords = new HashSet<string>(source.m_Keywords);
            m_Tags = new Dictionary<string, string>(source.m_Tags);
            m_RenderQueue = source.m_RenderQueue;
        }

        internal override Object CloneAsset()
        {
            Material copy = (Material)base.CloneAsset();
            copy.CopyFrom(this);
            copy.m_Owner = null;
            return copy;
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return m_Offsets.TryGetValue("_MainTex", out Vector2 v) ? v : Vector2.zero; }
            set { m_Offsets["_MainTex"] = value; }
        }

        public Vector2 mainTextureScale
        {
            get { return m_Scales.TryGetValue("_MainTex", out Vector2 v) ? v : Vector2.one; }
            set { m_Scales["_MainTex"] = value; }
        }

        public int renderQueue
        {
            // An unset or negative queue reads as 2000 in this stub whatever the shader, whereas
            // Unity reads the shader's own queue.
            get { return m_RenderQueue < 0 ? (int)Rendering.RenderQueue.Geometry : m_RenderQueue; }
            set { m_RenderQueue = value; }
        }

        /// <summary>
        /// True in this stub only once a colour, float or texture of that name has been set on the
        /// material, whereas Unity answers from the shader's declared properties.
        /// </summary>
        public bool HasProperty(string name)
        {
            return m_Colors.ContainsKey(name) || m_Floats.ContainsKey(name) || m_Textures.ContainsKey(name);
        }

        public Color GetColor(string name)
        {
            return m_Colors.TryGetValue(name, out Color c) ? c : Color.white;
        }

        public void SetColor(string name, Color value)
        {
            m_Colors[name] = value;
        }

        public float GetFloat(string name)
        {
            return m_Floats.TryGetValue(name, out float f) ? f : 0f;
        }

        public void SetFloat(string name, float value)
        {
            m_Floats[name] = value;
        }

        public int GetInt(string name)
        {
            return (int)GetFloat(name);
        }

        public void SetInt(string name, int value)
        {
            m_Floats[name] = value;
        }

        public Texture GetTexture(string name)
        {
            return m_Textures.TryGetValue(name, out Texture t) ? t : null;
        }

        public void SetTexture(string name, Texture value)
        {
            m_Textures[name] = value;
        }

        public void EnableKeyword(string keyword)
        {
            m_Keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword)
        {
            m_Keywords.Remove(keyword);
        }

        public bool IsKeywordEnabled(string keyword)
        {
            return m_Keywords.Contains(keyword);
        }

        public void SetOverrideTag(string tag, string val)
        {
            m_Tags[tag] = val;
        }

        public string GetTag(string tag, bool searchFallbacks)
        {
            return GetTag(tag, searchFallbacks, "");
        }

        /// <summary>
        /// searchFallbacks is ignored and only tags set through SetOverrideTag are found, unlike
        /// Unity, which also reads the shader's tags.
        /// </summary>
        public string GetTag(string tag, bool searchFallbacks, string defaultValue)
        {
            return m_Tags.TryGetValue(tag, out string v) ? v : defaultValue;
        }
    }
}
