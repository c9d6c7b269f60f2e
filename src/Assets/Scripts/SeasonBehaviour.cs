/*
 * Pairs a season key with the check image that LightManager.ChangeSeason sets to checked or
 * unchecked.
 */
using UnityEngine;
using UnityEngine.UI;

public class SeasonBehaviour : MonoBehaviour
{
    public string key;
    public Image m_Check;
}
