/*
 * Swaps every renderer under this object to one highlight material and back again.
 * SaveBaseMaterial records each renderer's material in GetComponentsInChildren order, which
 * includes this object's own renderer, and also keeps this object's material. ApplyOkayMaterial
 * overwrites all of them with m_OkayMaterial and sets a flag so that a later save cannot record
 * the highlight as the original. ResetTrueMaterial clears the flag and restores the materials by
 * index.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class AppartementBehaviour : MonoBehaviour
{
    public Material m_OkayMaterial;
    public List<Material> m_ChildrenMat = new List<Material>();
    public Material m_ThisMat;

    /// <summary>
    /// While true, SaveBaseMaterial returns at once, so the highlighted materials are never stored
    /// as the originals.
    /// </summary>
    private bool m_SpecialActivate = false;

    // Start is called before the first frame update
    void Start()
    {
        SaveBaseMaterial();
    }

    // Update is called once per frame
    void Update()
    {
            
    }

    public void SaveBaseMaterial()
    {
        if (m_SpecialActivate) return;
        m_ChildrenMat.Clear();
        Renderer[] rend = gameObject.GetComponentsInChildren<Renderer>();
        for (int i = 0; i < rend.Length; i++)
        {
            // The list index must match the renderer order, because ResetTrueMaterial restores the
            // materials position by position.
            m_ChildrenMat.Add(rend[i].material);
        }

        if (this.GetComponent<Renderer>().material != m_OkayMaterial)
        {
            m_ThisMat = this.GetComponent<Renderer>().material;
        }
    }

    public void ApplyOkayMaterial()
    {
        if (m_OkayMaterial == null)
        {
            return;
        }
        m_SpecialActivate = true;
        foreach (Renderer item in gameObject.GetComponentsInChildren<Renderer>())
        {
            item.material = m_OkayMaterial;
        }

        if (m_ThisMat != null)
        {
            this.GetComponent<Renderer>().material = m_OkayMaterial;
        }
    }

    public void ResetTrueMaterial()
    {
        m_SpecialActivate = false;
        Renderer[] rend = gameObject.GetComponentsInChildren<Renderer>();
        // If renderers were added or removed since the save, the restore is skipped rather than
        // giving them mismatched materials, but the flag above has already been cleared.
        if (m_ChildrenMat.Count != rend.Length)
        {
            return;
        }
        for (int i = 0; i < rend.Length; i++)
        {
            rend[i].material = m_ChildrenMat[i];
        }
        if (m_ThisMat != null)
        {
            this.GetComponent<Renderer>().material = m_ThisMat;
        }
    }
}
