// Stand-ins for the namespaces UnityEngine.Audio and UnityEngine.UIElements, which the project imports without using
// any of their members.
namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
    }
}

namespace UnityEngine.UIElements
{
    public class VisualElement
    {
    }
}
