// Stand-in for Unity's Post Processing Stack v2 (UnityEngine.Rendering.PostProcessing): components and settings that
// keep their values; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
    }

    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile profile { get; set; }
    }

    public sealed class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing
        {
            None = 0,
            FastApproximateAntialiasing = 1,
            SubpixelMorphologicalAntialiasing = 2,
            TemporalAntialiasing = 3
        }

        public Antialiasing antialiasingMode;
    }
}
