/*
 * Keeps a client across scene loads and logs each overview's apartment name once whenever the test
 * flag is set.
 */
using System.Net.Sockets;
using UnityEngine;
using TMPro;


public class ClientManager : MonoBehaviour {

    public static ClientManager instance;
    public UserClient m_Client;

    public bool m_DisplayTest = false;

    public int m_DisplayedAppartement = 0;

    private void Awake() {
        // The first instance to awaken becomes the static reference, and later ones leave it
        // unchanged.
        if(instance == null) {
            instance = this;
        }


        DontDestroyOnLoad(this);
    }

    // Start is called before the first frame update
    void Start() {

    }

    // Update is called once per frame
    void Update() {
        if(m_DisplayTest) {
            // Cleared before the loop so the list prints once each time the flag is set.
            m_DisplayTest = false;
            for(int i = 0; i < m_Client.m_MIVATIXOverviewList.Count; i++) {
                Debug.Log(m_Client.m_MIVATIXOverviewList[i].m_AppartementInfo.name);
            }
        }
    }
}
