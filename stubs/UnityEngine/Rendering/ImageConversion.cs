// Stand-in for UnityEngine.ImageConversion: PNG/JPG decoded into a Texture2D and encoded from it (StbImageSharp, StbImageWriteSharp).
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public static class ImageConversion
    {
        private static readonly byte[] s_QuestionMark = { 0x3C, 0x66, 0x06, 0x0C, 0x18, 0x18, 0x00, 0x18 };

        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            bool png = data != null && data.Length > 8 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
            bool jpg = data != null && data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8;
            ImageResult image = null;
            if (png || jpg)
            {
                try
                {
                    image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                }
                catch (Exception)
                {
                    image = null;
                }
            }
            if (image == null)
            {
                tex.Reinitialize(8, 8);
                for (int i = 0; i < 64; i++)
                {
                    bool mark = (s_QuestionMark[7 - i / 8] & (0x80 >> (i % 8))) != 0;
                    tex.m_Pixels[i] = mark ? new Color32(255, 0, 0, 255) : new Color32(255, 255, 255, 255);
                }
                return false;
            }
            int w = image.Width;
            int h = image.Height;
            tex.Reinitialize(w, h);
            tex.format = jpg ? TextureFormat.RGB24 : TextureFormat.ARGB32;
            byte[] src = image.Data;
            for (int y = 0; y < h; y++)
            {
                int s = (h - 1 - y) * w * 4;
                for (int x = 0; x < w; x++, s += 4)
                {
                    tex.m_Pixels[y * w + x] = new Color32(src[s], src[s + 1], src[s + 2], src[s + 3]);
                }
            }
            return true;
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            bool alpha = tex.format != TextureFormat.RGB24;
            MemoryStream stream = new MemoryStream();
            new ImageWriter().WritePng(TopDown(tex, alpha), tex.width, tex.height,
                alpha ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue, stream);
            return stream.ToArray();
        }

        public static byte[] EncodeToJPG(this Texture2D tex)
        {
            return EncodeToJPG(tex, 75);
        }

        public static byte[] EncodeToJPG(this Texture2D tex, int quality)
        {
            MemoryStream stream = new MemoryStream();
            new ImageWriter().WriteJpg(TopDown(tex, false), tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream,
                Mathf.Clamp(quality, 1, 100));
            return stream.ToArray();
        }

        private static byte[] TopDown(Texture2D tex, bool alpha)
        {
            int w = tex.width;
            int h = tex.height;
            int n = alpha ? 4 : 3;
            byte[] result = new byte[w * h * n];
            int d = 0;
            for (int y = h - 1; y >= 0; y--)
            {
                for (int x = 0; x < w; x++)
                {
                    Color32 c = tex.m_Pixels[y * w + x];
                    result[d++] = c.r;
                    result[d++] = c.g;
                    result[d++] = c.b;
                    if (alpha)
                    {
                        result[d++] = c.a;
                    }
                }
            }
            return result;
        }
    }
}
