/*
 * Swaps this object's renderer between two assigned materials and sets the shadow mode and layer
 * to match.
 */
using UnityEngine;

public class BaseMaterial : MonoBehaviour
{
    public Material m_BaseMaterial;
    public Material m_ToSwitch;

    /// <summary>
    /// true applies m_BaseMaterial with normal shadow casting on layer 9. false applies m_ToSwitch,
    /// renders only shadows, and moves the object to layer 2, Unity's built-in Ignore Raycast
    /// layer. If the chosen material is null, nothing changes.
    /// </summary>
    public void SwitchToBase(bool wantBase)
    {
        if (wantBase)
        {
            if (m_BaseMaterial != null)
            {
                this.gameObject.GetComponent<Renderer>().material = m_BaseMaterial;
                this.gameObject.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                this.gameObject.layer = 9;
            }
        }
        else if (m_ToSwitch != null)
        {
            this.gameObject.GetComponent<Renderer>().material = m_ToSwitch;
            this.gameObject.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;

            this.gameObject.layer = 2;
        }
    }
}
