using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class OptionElement : MonoBehaviour
{
    public TextMeshProUGUI m_Context;

    public Toggle m_Toggle;

    public CustomOption m_CurrentOption;
    public ModificationOption m_ActualModif;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
