/*
 * Serializable records for an apartment's configurations, groups, furniture and covering
 * materials, with position, rotation and scale stored per axis. Furniture and DiveMaterial each
 * turn a packed id string into a list of ints, which callers read after calling ParseList or
 * GenerateArray.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// CONFIGURATION, GROUPES ET MOBILIER D'UN APPARTEMENT
/// </summary>
[Serializable]
public class Configuration
{
    public int id;
    public string name;
    public float price;
    public int principale;  // 1 : configuration chargee par defaut
}

[Serializable]
public class ListGroup
{
    public Group[] groups;
}

[Serializable]
public class Group
{
    public int id;
    public string name;
    public bool is_static;

    public float posX, posY, posZ;  // coordonnees three.js
    public float rotX, rotY, rotZ;
    public float sclX, sclY, sclZ;

    public GameObject m_GameObject;
}

[Serializable]
public class Furniture
{
    public int id;
    public int idObject;
    public int idGroup;     // <= 0 : hors groupe
    public string name;
    public bool is_static;
    public bool locked;
    public string linkedFurniture;  // ids des meubles lies : "12/34"

    public float posX, posY, posZ;  // coordonnees three.js
    public float rotX, rotY, rotZ;
    public float sclX, sclY, sclZ;

    public GameObject m_GameObject;
    public List<int> m_LinkedList = new List<int>();

    public void ParseList()
    {
        // The list is cleared first, so a second call replaces it instead of appending. Example:
        // "12//34/x" gives [12, 34], because empty pieces are dropped and non-numeric ones are
        // skipped.
        m_LinkedList.Clear();
        if (string.IsNullOrEmpty(linkedFurniture))
            return;

        foreach (string link in linkedFurniture.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
        {
            int id_link;
            if (int.TryParse(link, NumberStyles.Integer, CultureInfo.InvariantCulture, out id_link))
                m_LinkedList.Add(id_link);
        }
    }
}

/// <summary>
/// MATERIAU DE REVETEMENT (BMReadMaterialid.php)
/// </summary>
[Serializable]
public class ListDiveMaterial
{
    public DiveMaterial[] dive_materials;
}

[Serializable]
public class DiveMaterial
{
    public int id;
    public string name;
    public string maker;
    public string detail;
    public string icon;         // image en data-URL base64
    public float price;         // prix au m2 ou au ml
    public float added_price;
    public int price_type;      // 1 : ml, 2 : m2
    public int harmony;         // materiau a propager aux etiquettes liees
    public string material;     // ids des materiaux : ["12","34"]

    public List<int> m_MaterialID = new List<int>();

    public void GenerateArray()
    {
        // Brackets, quotes and commas all act as separators, so "[\"12\",\"34\"]" yields 12 and
        // 34. Unlike ParseList, a non-numeric piece throws FormatException.
        m_MaterialID.Clear();
        if (string.IsNullOrEmpty(material))
            return;

        string[] separators = new string[] { "[", "\"", ",", "]" };
        foreach (string mat in material.Split(separators, StringSplitOptions.RemoveEmptyEntries))
        {
            m_MaterialID.Add(int.Parse(mat, CultureInfo.InvariantCulture));
        }
    }
}
