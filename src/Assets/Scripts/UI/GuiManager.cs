/*
 * Loads the category icons at startup and maps each category to its display name. Awake stores the
 * shared instance and starts one texture download per category into a static sprite array. Each
 * download callback increments a counter whether or not a texture arrived, so the counter tracks
 * finished downloads rather than sprites actually loaded. A date helper also formats database date
 * strings.
 */
using System.Globalization;
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace elronor
{
    /// <summary>
    /// Custom, Option and Count are aliases sharing the values of Global, Options and TOT, so TOT
    /// (14) sizes arrays and Global and Options fill its last two slots (12 and 13).
    /// </summary>
    public enum TypeMIVATIX { Elec, Sol, Mur, Sdb, Plin, Cuis, Pte, Plom, Cloi, Plaf, Color, Menui, Global, Options, TOT, Custom = Global, Option = Options, Count = TOT }
    public class GuiManager : MonoBehaviour
    {


        /// <summary>
        /// Set in Awake, so it stays null until that has run.
        /// </summary>
        public static GuiManager instance;

        public static readonly string library = "http://www.icon-library.example/library";
        public static Sprite[] mivatixIcons;

        /// <summary>
        /// Rises once per finished icon download and reaches 14 after all of them finish, failed
        /// ones included.
        /// </summary>
        public int m_LoadedIcon;
        [Space]
        public Transform[] guiTexts;

        private void Awake()
        {
            instance = this;

            mivatixIcons = new Sprite[(int)TypeMIVATIX.TOT];
            string dir = Path.Combine(library, "resources/icons");
            // With TOT at 14, the bound is 12, so this loop covers Elec through Menui, and Global
            // and Options are loaded separately below.
            for (int i = 0; i < ((int)TypeMIVATIX.TOT) - 2; i++)
            {
                // A copy of the index is captured so each callback writes to its own slot.
                int l_index = i;
                string name = ((TypeMIVATIX)i).ToString().ToLower() + ".png";
                StartCoroutine(Tools.LoadTexture(Path.Combine(dir, name), delegate (Texture2D tex)
                {
                    if (tex != null)
                    {
                        mivatixIcons[l_index] = Tools.TexToSprite(tex);
                    }
                    m_LoadedIcon++;
                }));
            }

            // nameof yields the member name itself, so this requests the lowercased Global name
            // plus ".png".
            string nameB = nameof(TypeMIVATIX.Global).ToLower() + ".png";
            StartCoroutine(Tools.LoadTexture(Path.Combine(dir, nameB), delegate (Texture2D tex)
            {
                if (tex != null)
                {
                    // Length - 2 is index 12, the Global slot.
                    mivatixIcons[mivatixIcons.Length - 2] = Tools.TexToSprite(tex);
                }
                m_LoadedIcon++;
            }));
            string nameC = nameof(TypeMIVATIX.Options).ToLower() + ".png";
            StartCoroutine(Tools.LoadTexture(Path.Combine(dir, nameC), delegate (Texture2D tex)
            {
                if (tex != null)
                {
                    // Length - 1 is index 13, the Options slot.
                    mivatixIcons[mivatixIcons.Length - 1] = Tools.TexToSprite(tex);
                }
                m_LoadedIcon++;
            }));
        }

        /// <summary>
        /// A null, empty or whitespace string falls back to today; otherwise parsing follows the
        /// current culture, and the result is always formatted as two-digit day, two-digit month
        /// and four-digit year separated by dots.
        /// </summary>
        public static string GetFormatedDate(string bddDate)
        {
            DateTime date;
            if (string.IsNullOrWhiteSpace(bddDate)) date = DateTime.Today;
            else date = Convert.ToDateTime(bddDate);

            return date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
        }

        

      
        /// <summary>
        /// Because Custom shares Global's value it returns "Global", and Option returns "Options".
        /// </summary>
        public static string GetMivatixName(TypeMIVATIX type)
        {
            switch (type)
            {
                
                case TypeMIVATIX.Elec:
                    return "Electricite";
                case TypeMIVATIX.Sol:
                    return "Revetement de sol";
                case TypeMIVATIX.Mur:
                    return "Revetement vertical";
                case TypeMIVATIX.Sdb:
                    return "Salle d'eau";
                case TypeMIVATIX.Plin:
                    return "Plinthe";
                case TypeMIVATIX.Cuis:
                    return "Cuisine";
                case TypeMIVATIX.Pte:
                    return "Porte";
                case TypeMIVATIX.Plom:
                    return "Plomberie";
                case TypeMIVATIX.Cloi:
                    return "Cloison";
                case TypeMIVATIX.Plaf:
                    return "Faux plafond";
                case TypeMIVATIX.Color:
                    return "Mobilier";
                case TypeMIVATIX.Menui:
                    return "Menuiserie";
                case TypeMIVATIX.Global:
                    return "Global";
                case TypeMIVATIX.Options:
                    return "Options";
                // TOT, Count and any cast value outside the listed members give an empty string.
                default:
                    return "";
            }
        }
    }
}
