using UnityEngine;

/// <summary>
/// Gestionnaire de la scene d'accueil, garde d'une scene a l'autre : racine du site et plateforme de l'application
/// </summary>
public class LoadingManager : MonoBehaviour
{
    public enum CameraMode { }

    public static LoadingManager instance;
    public static string root = "https://www.apartment-viewer.example/";

    [Header("Plateforme")]
    public bool m_IsDesktop = true;
    public bool m_IsTablet = false;
    public bool isIOS = false;
    public string osType = "";

    [Header("Chargement")]
    public bool m_LoadDecoration = true;
    public bool m_ActivateAO = true;

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);

        switch (Application.platform)
        {
            case RuntimePlatform.Android: osType = "android"; break;
            case RuntimePlatform.IPhonePlayer: osType = "ios"; break;
            case RuntimePlatform.WebGLPlayer: osType = "webgl"; break;
            case RuntimePlatform.OSXPlayer: osType = "mac"; break;
            default: osType = "windows"; break;
        }
        isIOS = Application.platform == RuntimePlatform.IPhonePlayer;
        m_IsDesktop = Application.platform != RuntimePlatform.Android && !isIOS;
    }

    /// <summary>
    /// Un element de l'appartement n'a pas pu etre charge : le message d'erreur remplace l'avancement
    /// </summary>
    public void OnLoadingError()
    {
        LoadingPopup popup = CanvasManager.instance.m_LoadingPopupScript;
        popup.m_MainText.text = popup.m_ErrorMainText;
        popup.m_LoadingText.text = popup.m_ErrorLoadingText;
    }
}
