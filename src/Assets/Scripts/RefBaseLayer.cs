using UnityEngine;

/// <summary>
/// Garde le calque d'origine d'un objet pendant que les sols des autres etages sont caches
/// </summary>
public class RefBaseLayer : MonoBehaviour
{
    public int m_BaseLayer;

    public void Init()
    {
        m_BaseLayer = gameObject.layer;
    }
}
