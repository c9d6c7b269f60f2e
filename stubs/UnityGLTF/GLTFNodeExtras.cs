// Stand-in for the project's patched UnityGLTF keeping a node's glTF "extras": the JSON text, added to each imported node that has some.
using UnityEngine;

namespace UnityGLTF
{
    public class GLTFNodeExtras : MonoBehaviour
    {
        public string json;
    }
}
