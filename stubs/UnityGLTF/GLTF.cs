// Stand-in for UnityGLTF's GLTFSerialization library (namespaces GLTF, GLTF.Extensions): the load error and the GLB/JSON look-ups.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;

namespace GLTF
{
    public class GLTFLoadException : Exception
    {
        public GLTFLoadException(string message) : base(message)
        {
        }

        public GLTFLoadException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}

namespace GLTF.Extensions
{
    public static class GLTFJson
    {
        private const uint GlbMagic = 0x46546C67;
        private const uint JsonChunk = 0x4E4F534A;

        public static bool IsGlb(byte[] data)
        {
            return data.Length >= 20 && BitConverter.ToUInt32(data, 0) == GlbMagic;
        }

        public static string ReadJson(byte[] data)
        {
            if (!IsGlb(data))
            {
                return Encoding.UTF8.GetString(data);
            }
            int length = (int)BitConverter.ToUInt32(data, 12);
            if (BitConverter.ToUInt32(data, 16) != JsonChunk || 20 + length > data.Length)
            {
                throw new GLTFLoadException("GLB without a JSON chunk");
            }
            return Encoding.UTF8.GetString(data, 20, length);
        }

        public static List<string> ExternalUris(string json)
        {
            List<string> uris = new List<string>();
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                foreach (string array in new[] { "buffers", "images" })
                {
                    if (!doc.RootElement.TryGetProperty(array, out JsonElement items) || items.ValueKind != JsonValueKind.Array)
                    {
                        continue;
                    }
                    foreach (JsonElement item in items.EnumerateArray())
                    {
                        if (item.ValueKind == JsonValueKind.Object && item.TryGetProperty("uri", out JsonElement uri) && uri.ValueKind == JsonValueKind.String)
                        {
                            string value = uri.GetString();
                            if (!value.StartsWith("data:", StringComparison.OrdinalIgnoreCase) && !uris.Contains(value))
                            {
                                uris.Add(value);
                            }
                        }
                    }
                }
            }
            return uris;
        }
    }
}
