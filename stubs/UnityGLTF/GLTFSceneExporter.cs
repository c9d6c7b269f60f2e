// Stand-in for UnityGLTF.GLTFSceneExporter: writes hierarchies (active objects, TRS, meshes, materials, extras) as glTF through SharpGLTF.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json.Nodes;
using SharpGLTF.Memory;
using SharpGLTF.Schema2;
using SharpGLTF.Transforms;
using SharpGLTF.Validation;
using UnityEngine;
using UnityGLTF.Extensions;
using NVector3 = System.Numerics.Vector3;
using Material = UnityEngine.Material;
using Mesh = UnityEngine.Mesh;

namespace UnityGLTF
{
    public class GLTFSceneExporter
    {
        private readonly Transform[] m_Roots;
        private ModelRoot m_Model;
        private Dictionary<(Mesh, string), SharpGLTF.Schema2.Mesh> m_Meshes;
        private Dictionary<Material, SharpGLTF.Schema2.Material> m_Materials;

        /// <summary>
        /// The export options are ignored.
        /// </summary>
        public GLTFSceneExporter(Transform[] rootTransforms, ExportOptions options)
        {
            m_Roots = rootTransforms ?? new Transform[0];
        }

        public void SaveGLB(string path, string fileName)
        {
            Directory.CreateDirectory(path);
            File.WriteAllBytes(Path.Combine(path, fileName + ".glb"), SaveGLBToByteArray(fileName));
        }

        public byte[] SaveGLBToByteArray(string sceneName)
        {
            return Export(sceneName).WriteGLB(Settings()).ToArray();
        }

        public void SaveGLTFandBin(string path, string fileName)
        {
            Directory.CreateDirectory(path);
            Export(fileName).SaveGLTF(Path.Combine(path, fileName + ".gltf"), Settings());
        }

        private static WriteSettings Settings()
        {
            return new WriteSettings { Validation = ValidationMode.Skip };
        }

        private ModelRoot Export(string sceneName)
        {
            m_Model = ModelRoot.CreateModel();
            m_Meshes = new Dictionary<(Mesh, string), SharpGLTF.Schema2.Mesh>();
            m_Materials = new Dictionary<Material, SharpGLTF.Schema2.Material>();
            Scene scene = m_Model.UseScene(sceneName);
            m_Model.DefaultScene = scene;
            foreach (Transform root in m_Roots)
            {
                if (root != null)
                {
                    ExportNode(scene, root);
                }
            }
            return m_Model;
        }

        private void ExportNode(IVisualNodeContainer parent, Transform t)
        {
            Node node = parent.CreateNode(t.name);
            node.LocalTransform = new AffineTransform(t.localScale.ToGltfVector3Raw(), t.localRotation.ToGltfQuaternionConvert(), t.localPosition.ToGltfVector3Convert());
            GLTFNodeExtras extras = t.GetComponent<GLTFNodeExtras>();
            if (extras != null && !string.IsNullOrEmpty(extras.json))
            {
                node.Extras = JsonNode.Parse(extras.json);
            }
            // Only MeshFilter plus MeshRenderer geometry is written. Skinned meshes and animation,
            // which UnityGLTF can export, are skipped.
            MeshFilter filter = t.GetComponent<MeshFilter>();
            MeshRenderer renderer = t.GetComponent<MeshRenderer>();
            if (filter != null && filter.sharedMesh != null && renderer != null && renderer.enabled)
            {
                node.Mesh = ExportMesh(filter.sharedMesh, renderer.sharedMaterials);
            }
            for (int i = 0; i < t.childCount; i++)
            {
                Transform child = t.GetChild(i);
                if (child.gameObject.activeSelf)
                {
                    ExportNode(node, child);
                }
            }
        }

        private SharpGLTF.Schema2.Mesh ExportMesh(Mesh mesh, Material[] materials)
        {
            string key = string.Join(",", Array.ConvertAll(materials, m => m == null ? "0" : m.GetInstanceID().ToString()));
            if (m_Meshes.TryGetValue((mesh, key), out SharpGLTF.Schema2.Mesh cached))
            {
                return cached;
            }
            Vector3[] vertices = mesh.vertices;
            List<int> submeshes = new List<int>();
            for (int s = 0; s < mesh.subMeshCount; s++)
            {
                if (vertices.Length > 0 && mesh.GetTriangles(s).Length >= 3)
                {
                    submeshes.Add(s);
                }
            }
            if (submeshes.Count == 0)
            {
                m_Meshes[(mesh, key)] = null;
                return null;
            }
            // Only positions, normals and the first UV set are written, so vertex colours,
            // tangents and further UV sets are dropped.
            NVector3[] positions = Array.ConvertAll(vertices, v => v.ToGltfVector3Convert());
            Accessor position = VertexAccessor(positions, DimensionType.VEC3);
            Accessor normal = null;
            Vector3[] normals = mesh.normals;
            if (normals.Length == vertices.Length)
            {
                normal = VertexAccessor(Array.ConvertAll(normals, n => n.sqrMagnitude > 1e-12f ? n.normalized.ToGltfVector3Convert() : NVector3.UnitY), DimensionType.VEC3);
            }
            Accessor uv = null;
            Vector2[] uvs = mesh.uv;
            if (uvs.Length == vertices.Length)
            {
                uv = VertexAccessor(Array.ConvertAll(uvs, v => v.ToGltfVector2FlipV()), DimensionType.VEC2);
            }
            SharpGLTF.Schema2.Mesh result = m_Model.CreateMesh(mesh.name);
            foreach (int s in submeshes)
            {
                int[] triangles = mesh.GetTriangles(s);
                uint[] indices = new uint[triangles.Length - triangles.Length % 3];
                for (int i = 0; i < indices.Length; i += 3)
                {
                    indices[i] = (uint)triangles[i];
                    indices[i + 1] = (uint)triangles[i + 2];
                    indices[i + 2] = (uint)triangles[i + 1];
                }
                MeshPrimitive primitive = result.CreatePrimitive();
                primitive.SetVertexAccessor("POSITION", position);
                if (normal != null)
                {
                    primitive.SetVertexAccessor("NORMAL", normal);
                }
                if (uv != null)
                {
                    primitive.SetVertexAccessor("TEXCOORD_0", uv);
                }
                Accessor index = m_Model.CreateAccessor();
                BufferView view = m_Model.UseBufferView(MemoryMarshal.AsBytes(indices.AsSpan()).ToArray(), 0, null, 0, BufferMode.ELEMENT_ARRAY_BUFFER);
                index.SetIndexData(view, 0, indices.Length, IndexEncodingType.UNSIGNED_INT);
                primitive.SetIndexAccessor(index);
                primitive.DrawPrimitiveType = PrimitiveType.TRIANGLES;
                primitive.Material = ExportMaterial(s < materials.Length ? materials[s] : null);
            }
            m_Meshes[(mesh, key)] = result;
            return result;
        }

        private Accessor VertexAccessor<T>(T[] data, DimensionType dimensions) where T : struct
        {
            BufferView view = m_Model.UseBufferView(MemoryMarshal.AsBytes(data.AsSpan()).ToArray(), 0, null, 0, BufferMode.ARRAY_BUFFER);
            Accessor accessor = m_Model.CreateAccessor();
            accessor.SetVertexData(view, 0, data.Length, new AttributeFormat(dimensions, EncodingType.FLOAT, false));
            return accessor;
        }

        /// <summary>
        /// Only the colour, _Metallic and _Glossiness are exported, with blend mode chosen from the
        /// colour's alpha alone. Textures and emission, which UnityGLTF exports, are not.
        /// </summary>
        private SharpGLTF.Schema2.Material ExportMaterial(Material material)
        {
            if (material == null)
            {
                return null;
            }
            if (m_Materials.TryGetValue(material, out SharpGLTF.Schema2.Material cached))
            {
                return cached;
            }
            SharpGLTF.Schema2.Material result = m_Model.CreateMaterial(material.name);
            result.InitializePBRMetallicRoughness();
            Color color = material.color;
            MaterialChannel baseColor = result.FindChannel("BaseColor").Value;
            baseColor.Color = color.ToGltfColorRaw();
            MaterialChannel metallic = result.FindChannel("MetallicRoughness").Value;
            metallic.SetFactor("MetallicFactor", material.GetFloat("_Metallic"));
            metallic.SetFactor("RoughnessFactor", 1f - (material.HasProperty("_Glossiness") ? material.GetFloat("_Glossiness") : 0.5f));
            if (color.a < 1f)
            {
                result.Alpha = AlphaMode.BLEND;
            }
            m_Materials[material] = result;
            return result;
        }
    }
}
