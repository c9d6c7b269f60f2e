// Stand-in for UnityGLTF.GLTFComponent (the project's patched copy): loads the glTF at GLTFUri under its GameObject.
using System;
using System.Threading.Tasks;
using SharpGLTF.Schema2;
using UnityEngine;

namespace UnityGLTF
{
    public class GLTFComponent : MonoBehaviour
    {
        public string GLTFUri;
        public bool isMobile;
        public string osType;
        public bool loadOnStart;
        public GLTFSceneImporter.ColliderType Collider = GLTFSceneImporter.ColliderType.Mesh;

        public GameObject LastLoadedScene { get; private set; }

        private async Task Start()
        {
            if (loadOnStart)
            {
                await Load();
            }
        }

        public async Task Load()
        {
            string uri = GLTFUri;
            ModelRoot model = await Task.Run(() => GLTFSceneImporter.ReadAsync(uri)).ConfigureAwait(false);
            TaskCompletionSource<GameObject> built = new TaskCompletionSource<GameObject>();
            Runtime.s_Context.Post(_ =>
            {
                try
                {
                    built.SetResult(this ? GLTFSceneImporter.Instantiate(model, transform, Collider) : null);
                }
                catch (Exception e)
                {
                    built.SetException(e);
                }
            }, null);
            LastLoadedScene = await built.Task.ConfigureAwait(false);
        }
    }
}
