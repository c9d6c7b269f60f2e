// Stand-in for UnityGLTF.GLTFSceneImporter: fetches a .gltf/.glb (http(s), file:// or path), parses it with SharpGLTF and builds the scene.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using GLTF;
using GLTF.Extensions;
using SharpGLTF.Memory;
using SharpGLTF.Schema2;
using SharpGLTF.Validation;
using UnityEngine;
using UnityGLTF.Extensions;
using NQuaternion = System.Numerics.Quaternion;
using NVector2 = System.Numerics.Vector2;
using NVector3 = System.Numerics.Vector3;
using Material = UnityEngine.Material;
using Mesh = UnityEngine.Mesh;

namespace UnityGLTF
{
    /// <summary>
    /// This is a static reader plus builder here, whereas UnityGLTF's GLTFSceneImporter is a class
    /// constructed from a glTF location and import options, with its own scene-loading methods.
    /// </summary>
    public static class GLTFSceneImporter
    {
        public enum ColliderType
        {
            None,
            Box,
            Mesh,
            MeshConvex
        }

        private static readonly HttpClient s_Http = new HttpClient();

        public static async Task<ModelRoot> ReadAsync(string uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                throw new GLTFLoadException("GLTFUri is empty");
            }
            byte[] main = await FetchAsync(uri, null).ConfigureAwait(false);
            Dictionary<string, ArraySegment<byte>> files = new Dictionary<string, ArraySegment<byte>>();
            foreach (string relative in GLTFJson.ExternalUris(GLTFJson.ReadJson(main)))
            {
                byte[] content = await FetchAsync(relative, uri).ConfigureAwait(false);
                files[relative] = content;
                files[Uri.UnescapeDataString(relative)] = content;
            }
            ReadContext context = ReadContext.Create(name =>
            {
                if (files.TryGetValue(name, out ArraySegment<byte> found) || files.TryGetValue(Uri.UnescapeDataString(name), out found))
                {
                    return found;
                }
                throw new GLTFLoadException("Missing glTF resource " + name);
            });
            context.Validation = ValidationMode.TryFix;
            try
            {
                using (MemoryStream stream = new MemoryStream(main, false))
                {
                    return context.ReadSchema2(stream);
                }
            }
            catch (Exception e) when (!(e is GLTFLoadException))
            {
                throw new GLTFLoadException("Cannot parse " + uri + ": " + e.Message, e);
            }
        }

        private static async Task<byte[]> FetchAsync(string uri, string baseUri)
        {
            string location = uri;
            if (baseUri != null)
            {
                location = IsWeb(baseUri) || baseUri.StartsWith("file:", StringComparison.OrdinalIgnoreCase)
                    ? new Uri(new Uri(baseUri), uri).AbsoluteUri
                    : Path.Combine(Path.GetDirectoryName(Path.GetFullPath(baseUri)) ?? "", Uri.UnescapeDataString(uri));
            }
            try
            {
                if (IsWeb(location))
                {
                    using (HttpResponseMessage response = await s_Http.GetAsync(Engine.Redirect(location)).ConfigureAwait(false))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            throw new GLTFLoadException("HTTP " + (int)response.StatusCode + " for " + location);
                        }
                        return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    }
                }
                if (location.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                {
                    location = new Uri(location).LocalPath;
                }
                return await File.ReadAllBytesAsync(location).ConfigureAwait(false);
            }
            catch (Exception e) when (!(e is GLTFLoadException))
            {
                throw new GLTFLoadException("Cannot read " + location + ": " + e.Message, e);
            }
        }

        private static bool IsWeb(string uri)
        {
            return uri.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || uri.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
        }

        public static GameObject Instantiate(ModelRoot model, Transform parent, ColliderType collider)
        {
            return new SceneBuilder(collider).Build(model, parent);
        }

        private sealed class SceneBuilder
        {
            private readonly ColliderType m_Collider;
            private readonly Dictionary<int, (Mesh, Material[])> m_Meshes = new Dictionary<int, (Mesh, Material[])>();
            private readonly Dictionary<int, Material> m_Materials = new Dictionary<int, Material>();
            private Material m_DefaultMaterial;

            internal SceneBuilder(ColliderType collider)
            {
                m_Collider = collider;
            }

            /// <summary>
            /// Only the default (else first) scene is built, as plain GameObjects with meshes.
            /// Animations, skins, cameras and textures, which UnityGLTF imports, are left out.
            /// </summary>
            internal GameObject Build(ModelRoot model, Transform parent)
            {
                Scene scene = model.DefaultScene ?? (model.LogicalScenes.Count > 0 ? model.LogicalScenes[0] : null);
                GameObject root = new GameObject(string.IsNullOrEmpty(scene?.Name) ? "GLTFScene" : scene.Name);
                root.transform.SetParent(parent, false);
                IEnumerable<Node> nodes = scene != null ? scene.VisualChildren : RootNodes(model);
                foreach (Node node in nodes)
                {
                    CreateNode(node, root.transform);
                }
                root.AddComponent<InstantiatedGLTFObject>();
                return root;
            }

            private static IEnumerable<Node> RootNodes(ModelRoot model)
            {
                foreach (Node node in model.LogicalNodes)
                {
                    if (node.VisualParent == null)
                    {
                        yield return node;
                    }
                }
            }

            private void CreateNode(Node node, Transform parent)
            {
                GameObject go = new GameObject(string.IsNullOrEmpty(node.Name) ? "GLTFNode" + node.LogicalIndex : node.Name);
                go.transform.SetParent(parent, false);
                NVector3 scale = NVector3.One;
                NQuaternion rotation = NQuaternion.Identity;
                NVector3 translation = NVector3.Zero;
                if (!node.LocalTransform.TryDecompose(out scale, out rotation, out translation))
                {
                    System.Numerics.Matrix4x4 m = node.LocalMatrix;
                    System.Numerics.Matrix4x4.Decompose(m, out scale, out rotation, out translation);
                }
                go.transform.localPosition = translation.ToUnityVector3Convert();
                go.transform.localRotation = rotation.ToUnityQuaternionConvert();
                go.transform.localScale = scale.ToUnityVector3Raw();
                if (node.Extras != null)
                {
                    go.AddComponent<GLTFNodeExtras>().json = node.Extras.ToJsonString();
                }
                if (node.Mesh != null)
                {
                    AddMesh(go, node.Mesh);
                }
                foreach (Node child in node.VisualChildren)
                {
                    CreateNode(child, go.transform);
                }
            }

            private void AddMesh(GameObject go, SharpGLTF.Schema2.Mesh source)
            {
                if (!m_Meshes.TryGetValue(source.LogicalIndex, out (Mesh, Material[]) built))
                {
                    built = BuildMesh(source);
                    m_Meshes[source.LogicalIndex] = built;
                }
                go.AddComponent<MeshFilter>().sharedMesh = built.Item1;
                go.AddComponent<MeshRenderer>().sharedMaterials = built.Item2;
                Bounds bounds = built.Item1.bounds;
                switch (m_Collider)
                {
                    case ColliderType.Box:
                        BoxCollider box = go.AddComponent<BoxCollider>();
                        box.center = bounds.center;
                        box.size = bounds.size;
                        break;
                    case ColliderType.Mesh:
                    case ColliderType.MeshConvex:
                        MeshCollider collider = go.AddComponent<MeshCollider>();
                        collider.sharedMesh = built.Item1;
                        collider.convex = m_Collider == ColliderType.MeshConvex;
                        break;
                }
            }

            /// <summary>
            /// Only positions, normals, the first UV set and triangle-type primitives are read, so
            /// morph targets and vertex colours are not imported.
            /// </summary>
            private (Mesh, Material[]) BuildMesh(SharpGLTF.Schema2.Mesh source)
            {
                List<Vector3> vertices = new List<Vector3>();
                List<Vector3> normals = new List<Vector3>();
                List<Vector2> uvs = new List<Vector2>();
                bool allNormals = true;
                bool anyUv = false;
                Dictionary<(Accessor, Accessor, Accessor), int> offsets = new Dictionary<(Accessor, Accessor, Accessor), int>();
                IReadOnlyList<MeshPrimitive> primitives = source.Primitives;
                List<int>[] submeshes = new List<int>[primitives.Count];
                Material[] materials = new Material[primitives.Count];
                for (int p = 0; p < primitives.Count; p++)
                {
                    MeshPrimitive primitive = primitives[p];
                    submeshes[p] = new List<int>();
                    materials[p] = GetMaterial(primitive.Material);
                    Accessor position = primitive.GetVertexAccessor("POSITION");
                    if (position == null)
                    {
                        continue;
                    }
                    Accessor normal = primitive.GetVertexAccessor("NORMAL");
                    Accessor uv = primitive.GetVertexAccessor("TEXCOORD_0");
                    if (!offsets.TryGetValue((position, normal, uv), out int offset))
                    {
                        offset = vertices.Count;
                        offsets[(position, normal, uv)] = offset;
                        IAccessorArray<NVector3> positionData = position.AsVector3Array();
                        int count = positionData.Count;
                        for (int i = 0; i < count; i++)
                        {
                            vertices.Add(positionData[i].ToUnityVector3Convert());
                        }
                        IAccessorArray<NVector3> normalData = normal?.AsVector3Array();
                        bool hasNormals = normalData != null && normalData.Count == count;
                        allNormals &= hasNormals;
                        for (int i = 0; i < count; i++)
                        {
                            normals.Add(hasNormals ? normalData[i].ToUnityVector3Convert() : Vector3.zero);
                        }
                        IAccessorArray<NVector2> uvData = uv?.AsVector2Array();
                        bool hasUv = uvData != null && uvData.Count == count;
                        anyUv |= hasUv;
                        for (int i = 0; i < count; i++)
                        {
                            uvs.Add(hasUv ? uvData[i].ToUnityVector2FlipV() : Vector2.zero);
                        }
                    }
                    PrimitiveType mode = primitive.DrawPrimitiveType;
                    if (mode != PrimitiveType.TRIANGLES && mode != PrimitiveType.TRIANGLE_STRIP && mode != PrimitiveType.TRIANGLE_FAN)
                    {
                        continue;
                    }
                    foreach ((int A, int B, int C) t in primitive.GetTriangleIndices())
                    {
                        submeshes[p].Add(offset + t.A);
                        submeshes[p].Add(offset + t.C);
                        submeshes[p].Add(offset + t.B);
                    }
                }
                Mesh mesh = new Mesh();
                mesh.name = string.IsNullOrEmpty(source.Name) ? "GLTFMesh" + source.LogicalIndex : source.Name;
                mesh.vertices = vertices.ToArray();
                if (anyUv)
                {
                    mesh.uv = uvs.ToArray();
                }
                mesh.subMeshCount = Math.Max(1, submeshes.Length);
                for (int s = 0; s < submeshes.Length; s++)
                {
                    mesh.SetTriangles(submeshes[s].ToArray(), s);
                }
                if (allNormals && vertices.Count > 0)
                {
                    mesh.normals = normals.ToArray();
                }
                else
                {
                    mesh.RecalculateNormals();
                }
                mesh.RecalculateBounds();
                return (mesh, materials);
            }

            private Material GetMaterial(SharpGLTF.Schema2.Material source)
            {
                if (source == null)
                {
                    if (m_DefaultMaterial == null)
                    {
                        m_DefaultMaterial = new Material(Shader.Find("Standard"));
                        m_DefaultMaterial.name = "Default";
                        m_DefaultMaterial.color = Color.white;
                    }
                    return m_DefaultMaterial;
                }
                if (m_Materials.TryGetValue(source.LogicalIndex, out Material found))
                {
                    return found;
                }
                // Every material uses the Standard shader with only base colour, metallic and
                // glossiness set, and textures, emission and alpha mode are ignored. UnityGLTF
                // instead uses its own glTF shaders.
                Material material = new Material(Shader.Find("Standard"));
                material.name = string.IsNullOrEmpty(source.Name) ? "GLTFMaterial" + source.LogicalIndex : source.Name;
                MaterialChannel? baseColor = source.FindChannel("BaseColor") ?? source.FindChannel("Diffuse");
                material.color = baseColor.HasValue ? baseColor.Value.Color.ToUnityColorRaw() : Color.white;
                MaterialChannel? metallic = source.FindChannel("MetallicRoughness");
                if (metallic.HasValue)
                {
                    material.SetFloat("_Metallic", metallic.Value.GetFactor("MetallicFactor"));
                    material.SetFloat("_Glossiness", 1f - metallic.Value.GetFactor("RoughnessFactor"));
                }
                m_Materials[source.LogicalIndex] = material;
                return material;
            }
        }
    }
}
