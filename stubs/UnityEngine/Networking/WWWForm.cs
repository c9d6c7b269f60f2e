// Stand-in for UnityEngine.WWWForm and WWW.EscapeURL: form bodies url-encoded as Unity does, or multipart once a file is added.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        private const string k_BoundaryChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        private readonly List<(string name, byte[] value, string fileName, string type)> m_Fields = new List<(string, byte[], string, string)>();
        private readonly string m_Boundary;
        private bool m_ContainsFiles;

        public WWWForm()
        {
            char[] boundary = new char[40];
            for (int i = 0; i < boundary.Length; i++)
            {
                boundary[i] = k_BoundaryChars[System.Random.Shared.Next(k_BoundaryChars.Length)];
            }
            m_Boundary = new string(boundary);
        }

        public void AddField(string fieldName, string value)
        {
            m_Fields.Add((fieldName, Encoding.UTF8.GetBytes(value), null, "text/plain; charset=\"utf-8\""));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString(CultureInfo.InvariantCulture));
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            m_ContainsFiles = true;
            m_Fields.Add((fieldName, contents, fileName ?? "file.dat", mimeType ?? "application/octet-stream"));
        }

        internal string contentType
        {
            get { return m_ContainsFiles ? "multipart/form-data; boundary=\"" + m_Boundary + "\"" : "application/x-www-form-urlencoded"; }
        }

        /// <summary>
        /// This property is internal in this stub, and the stub has no headers property; Unity's
        /// WWWForm exposes data publicly, along with a headers dictionary that carries the
        /// Content-Type.
        /// </summary>
        internal byte[] data
        {
            get
            {
                MemoryStream stream = new MemoryStream();
                for (int i = 0; i < m_Fields.Count; i++)
                {
                    (string name, byte[] value, string fileName, string type) = m_Fields[i];
                    if (m_ContainsFiles)
                    {
                        string head = "--" + m_Boundary + "\r\nContent-Type: " + type + "\r\nContent-Disposition: form-data; name=\"" + name + "\""
                            + (fileName != null ? "; filename=\"" + fileName + "\"" : "") + "\r\n\r\n";
                        Write(stream, head);
                        stream.Write(value, 0, value.Length);
                        Write(stream, "\r\n");
                    }
                    else
                    {
                        Write(stream, (i > 0 ? "&" : "") + Escape(Encoding.UTF8.GetBytes(name)) + "=" + Escape(value));
                    }
                }
                if (m_ContainsFiles)
                {
                    Write(stream, "--" + m_Boundary + "--\r\n");
                }
                return stream.ToArray();
            }
        }

        private static void Write(MemoryStream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        internal static string Escape(byte[] bytes)
        {
            const string forbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";
            StringBuilder result = new StringBuilder(bytes.Length * 3);
            foreach (byte b in bytes)
            {
                if (b == ' ')
                {
                    result.Append('+');
                }
                else if (b < 32 || b > 126 || forbidden.IndexOf((char)b) >= 0)
                {
                    result.Append('%').Append(b.ToString("x2"));
                }
                else
                {
                    result.Append((char)b);
                }
            }
            return result.ToString();
        }
    }

    /// <summary>
    /// In this stub WWW is a static class that offers only EscapeURL, while Unity's WWW can also be
    /// instantiated to download from a URL.
    /// </summary>
    public static class WWW
    {
        public static string EscapeURL(string s)
        {
            return s == null ? null : WWWForm.Escape(Encoding.UTF8.GetBytes(s));
        }
    }
}
