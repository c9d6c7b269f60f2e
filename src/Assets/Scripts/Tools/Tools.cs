using System;
using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;

namespace elronor
{
    public static class Tools
    {
        // Pieces de l'appartement, par le code que porte le nom des sols ("Sol_SEJO_...").
        static readonly string[,] m_RoomNames = {
            { "SEJO", "Séjour" }, { "CUIS", "Cuisine" }, { "CHPA", "Chambre parentale" }, { "CHEF", "Chambre" }, { "CHEG", "Chambre" },
            { "CHAF", "Chambre" }, { "CHAG", "Chambre" }, { "SDEB", "Salle de bain" }, { "SDEE", "Salle d'eau" }, { "SANI", "WC" },
            { "ENTR", "Entrée" }, { "DEGT", "Dégagement" }, { "BURE", "Bureau" }, { "TERR", "Terrasse" }, { "EXTE", "Extérieur" }
        };

        /// <summary>
        /// Detruit les enfants de go a partir de l'index from, sauf ceux nommes keep
        /// </summary>
        public static void DeleteChildren(this GameObject go, int from = 0, string keep = "")
        {
            if (go == null) return;
            for (int i = go.transform.childCount - 1; i >= from; i--)
            {
                GameObject child = go.transform.GetChild(i).gameObject;
                if (keep == "" || child.name != keep)
                {
                    // Detache tout de suite : l'appelant recompte les enfants avant la fin de l'image.
                    child.transform.SetParent(null, false);
                    UnityEngine.Object.Destroy(child);
                }
            }
        }

        public static void DeleteChildrenType(GameObject go, int from, Type type)
        {
            for (int i = go.transform.childCount - 1; i >= from; i--)
            {
                GameObject child = go.transform.GetChild(i).gameObject;
                if (type != null && child.GetComponent(type) != null)
                    UnityEngine.Object.Destroy(child);
            }
        }

        public static void ClearChildrens(Transform parent)
        {
            DeleteChildren(parent.gameObject);
        }

        public static IEnumerator SendRequest(string URL, WWWForm param, Action<string> callback)
        {
            UnityWebRequest www = UnityWebRequest.Post(URL, param);
            www.downloadHandler = new DownloadHandlerBuffer();
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
                Debug.Log(www.error);
            else
                callback?.Invoke(www.downloadHandler.text);
        }

        /// <summary>
        /// Telecharge une image ; le callback recoit null si elle n'existe pas
        /// </summary>
        public static IEnumerator LoadTexture(string url, Action<Texture2D> callback)
        {
            UnityWebRequest www = new UnityWebRequest(url);
            www.downloadHandler = new DownloadHandlerBuffer();
            yield return www.SendWebRequest();

            Texture2D tex = null;
            if (!www.isNetworkError && !www.isHttpError)
            {
                tex = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                if (!tex.LoadImage(www.downloadHandler.data))
                    tex = null;
            }
            callback?.Invoke(tex);
        }

        public static IEnumerator LoadSprite(string url, Action<Sprite> callback)
        {
            yield return LoadTexture(url, (tex) => callback?.Invoke(tex != null ? TexToSprite(tex) : null));
        }

        public static Sprite TexToSprite(Texture2D tex)
        {
            return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// Nom de la piece d'un sol ("Sol_SEJO_1" -> "Séjour"), vide si le nom ne porte pas de piece connue
        /// </summary>
        public static string GetFloorName(string floorName)
        {
            if (string.IsNullOrEmpty(floorName)) return "";
            foreach (string part in floorName.Split('_'))
            {
                for (int i = 0; i < m_RoomNames.GetLength(0); i++)
                {
                    if (part == m_RoomNames[i, 0])
                        return m_RoomNames[i, 1];
                }
            }
            return "";
        }

        /// <summary>
        /// Parties separees par '_' a partir de l'index start (negatif : depuis la fin)
        /// </summary>
        public static string GetTextPart(string text, int start, int count)
        {
            string[] parts = text.Split('_');
            int first = start < 0 ? parts.Length + start : start;
            first = Mathf.Clamp(first, 0, parts.Length);
            return string.Join("_", parts, first, Mathf.Min(count, parts.Length - first));
        }

        /// <summary>
        /// Retire les count premieres parties separees par '_'
        /// </summary>
        public static string RemoveTextUnderscore(this string text, int count)
        {
            string[] parts = text.Split('_');
            if (count >= parts.Length) return text;
            return string.Join("_", parts, count, parts.Length - count);
        }

        public static string GetLastTextUnderscore(this string text)
        {
            return text.Substring(text.LastIndexOf('_') + 1);
        }

        /// <summary>
        /// Texte d'une liste JSON lue a la main : caracteres echappes (\u00e9, \/) remis en clair
        /// </summary>
        public static string ReformatCSVString(string text)
        {
            text = Regex.Replace(text, @"\\u([0-9a-fA-F]{4})", m => ((char)int.Parse(m.Groups[1].Value, NumberStyles.HexNumber)).ToString());
            return text.Replace("\\/", "/");
        }

        public static float RoundCM(float value)
        {
            return Mathf.Round(value * 100f) / 100f;
        }
    }
}
