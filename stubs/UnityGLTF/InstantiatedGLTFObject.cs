// Stand-in for UnityGLTF.InstantiatedGLTFObject: marks the root of an imported glTF scene, which can be duplicated.
using UnityEngine;

namespace UnityGLTF
{
    public class InstantiatedGLTFObject : MonoBehaviour
    {
        public InstantiatedGLTFObject Duplicate()
        {
            GameObject copy = Instantiate(gameObject);
            return copy.GetComponent<InstantiatedGLTFObject>();
        }
    }
}
