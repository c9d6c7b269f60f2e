// Stand-in for UnityEngine.Networking's download handlers (buffer, texture) and UnityWebRequestTexture.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        private byte[] m_Data = Array.Empty<byte>();

        internal DownloadHandler()
        {
        }

        public byte[] data
        {
            get { return m_Data; }
        }

        public string text
        {
            // Always decodes as UTF-8, whereas Unity takes the encoding from the charset in the
            // response's Content-Type header and uses UTF-8 only when none is given.
            get { return Encoding.UTF8.GetString(m_Data); }
        }

        internal void Receive(byte[] bytes)
        {
            m_Data = bytes;
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public DownloadHandlerBuffer()
        {
        }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        private Texture2D m_Texture;

        public DownloadHandlerTexture()
        {
        }

        public Texture2D texture
        {
            get
            {
                if ((object)m_Texture == null && data.Length > 0)
                {
                    m_Texture = new Texture2D(2, 2);
                    m_Texture.LoadImage(data);
                }
                return m_Texture;
            }
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            if (!www.isDone)
            {
                throw new InvalidOperationException("Cannot get content from an unfinished UnityWebRequest object");
            }
            if (www.isNetworkError)
            {
                throw new InvalidOperationException(www.error);
            }
            if (!(www.downloadHandler is DownloadHandlerTexture handler))
            {
                throw new InvalidOperationException("The UnityWebRequest's downloadHandler is not a DownloadHandlerTexture");
            }
            return handler.texture;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerTexture() };
        }
    }
}
