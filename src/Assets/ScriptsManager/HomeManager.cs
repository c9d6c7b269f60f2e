/*
 * Runs the client's start screen: on launch it reports a first install, checks the server's
 * version file, then tries an automatic sign-in keyed on the device's public IP and falls back to
 * a manual login popup. A successful login yields a UserClient, and chained coroutines then gather
 * its overviews, its free assignments and each overview's apartment, in that order. CGV acceptance
 * is checked next: each pending text is fetched and shown, each acceptance is posted back, and
 * once both flags are 1 the next scene loads. A separate path lists promoters and programs to open
 * an external CRM page. Most requests are form POSTs to paths under LoadingManager.root, and the
 * login, overview and CGV steps share m_Client.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;
using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using SFB;
using System.IO;
using UnityEngine.Events;
using System.Net;

public class HomeManager : MonoBehaviour
{
    /// <summary>
    /// Compared with LoadingManager.instance.m_IsTablet in Awake; a mismatch in either direction
    /// disables this manager's GameObject.
    /// </summary>
    public bool m_ForTablet = true;

    #region GameObject
    public GameObject m_Accueil;
    public GameObject m_Bienvenu;
    public GameObject m_ConnexionPopUp;
    public GameObject m_ConnexionCRMPopUp;
    public GameObject m_PasswordValidationPopUp;
    public GameObject m_ValidatePopUp;
    public GameObject m_NoAppartPopUp;
    public GameObject m_NewVersionPopup;
    public GameObject m_ResetPasswordPopup;
    public GameObject m_OnDownload;
    public GameObject m_CGVUpdatedPopup;
    #endregion

    #region InputField
    public TMP_InputField m_Login;
    public TMP_InputField m_Password;
    public TextMeshProUGUI m_LoginError;

    public TMP_InputField m_PasswordNew;
    public TMP_InputField m_PasswordValidate;

    public TMP_InputField m_ResetPassMail;
    public TMP_InputField m_ResetPassLogin;
    public TextMeshProUGUI m_ResetError;

    /// <summary>
    /// Set by TryConnect and reused by ValidatePassword and the PlayerPrefs save, so a password
    /// change always targets the login last submitted.
    /// </summary>
    public string m_ValidLogin;
    public string m_ValidPassword;

    #endregion 

    #region DebugText
    public TextMeshProUGUI m_DebugText;
    public TextMeshProUGUI m_ArgsText;
    #endregion

    #region CGV
    public GameObject m_PopupCGVDIVE;
    public TextMeshProUGUI m_TextCGVDIVE;
    public Text stet;
    public GameObject m_PopupCGVPromoteur;
    public TextMeshProUGUI m_TextCGVPromoteur;
    #endregion

    /// <summary>
    /// Each endpoint below is relative and is appended to LoadingManager.root when the request is
    /// built.
    /// </summary>
    private readonly string m_TryToConnectUserClient = @"library/phps/unity/client/UserClientConnection.php";
    private readonly string m_ResetPassword = @"library/phps/unity/client/ResetPassword.php";

    private readonly string m_GetUserClientMIVATIXOverview = @"library/phps/unity/client/GetUserClientMIVATIXOverview.php";
    private readonly string m_GetMIVATIXOverviewAppartement = @"library/phps/unity/appartement/BMReadAppartementidDB.php";
    private readonly string m_GetUserFreeAssign = @"library/phps/unity/client/GetUserFreeAssign.php";

    private readonly string m_GetCGVDIVE = @"library/phps/unity/client/GetCGVDIVE.php";
    private readonly string m_GetGlobalCGVDIVE = @"library/phps/unity/client/GetGlobalCGVDIVE.php";
    private readonly string m_GetCGVPromoteur = @"library/phps/unity/client/GetCGVPromoteur.php";
    private readonly string m_UpdateCGV = @"library/phps/unity/client/UpdateCGVClient.php";
    private readonly string m_UpdateCGVUpdated = @"library/phps/unity/client/UpdateCGVUpdated.php";

    private readonly string m_AddInstallation = @"library/phps/unity/client/AddInstallation.php";
    private readonly string m_AutomaticConnection = @"library/phps/unity/client/AutomaticConnection.php";
    private readonly string m_GetPPInfo = @"library/phps/unity/client/GetPPInfo.php";

    public HomeInfo m_HomePPInfo;
    public TMP_Dropdown m_PromoteursDropDown;
    /// <summary>
    /// Index into m_HomePPInfo.promoteurs. It keeps the last promoter shown, so reopening the CRM
    /// page starts on it (0 at first).
    /// </summary>
    private int promoteursValue;

    public TMP_Dropdown m_ProgramsDropDown;
    /// <summary>
    /// Holds the programs of the current promoter in the same order as m_ProgramsDropDown's
    /// options, so a dropdown index maps straight to an entry here.
    /// </summary>
    public List<ProgramInfo> m_AssocProgram = new List<ProgramInfo>();
    /// <summary>
    /// -1 until the user picks a program from the dropdown.
    /// </summary>
    private int programsValue = -1;

    /// <summary>
    /// The signed-in client, filled from server JSON and extended by the overview coroutines before
    /// it is handed to ClientManager.
    /// </summary>
    private UserClient m_Client;

    public string ip = "";

    #region Loading Element
    [Header ("Loading Element")]
    public Image m_RoundLoading;
    public TextMeshProUGUI m_PercentText;

    public Image m_RoundLoadingDL;
    public TextMeshProUGUI m_PercentTextDL;

    public Image m_BarLoading;
    #endregion


    /// <summary>
    /// Runs before Start, so a manager built for the other device type goes inactive before it
    /// sends any request.
    /// </summary>
    private void Awake() {   
        if ((m_ForTablet && !LoadingManager.instance.m_IsTablet) || (!m_ForTablet && LoadingManager.instance.m_IsTablet)){
            this.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Saved credentials prefill the fields. The version check then decides whether the automatic
    /// connection is attempted.
    /// </summary>
    void Start()
    {
        
        m_ConnexionPopUp.SetActive(false);
        m_ValidatePopUp.SetActive(false);

        m_Login.text = PlayerPrefs.GetString("login", "");
        m_Password.text = PlayerPrefs.GetString("password", "");

        // The flag is written only inside the callback, and SendRequest invokes that callback only
        // on success, so a failed install report is sent again on the next launch.
        if (PlayerPrefs.GetString("isFirstTime", "") == "") {
            WWWForm form = new WWWForm();
            form.AddField("type","mac");
            StartCoroutine(SendRequest(LoadingManager.root+m_AddInstallation, form, (result) =>
            {
                PlayerPrefs.SetString("isFirstTime", "nomore");
            }));
        }

        StartCoroutine(GetOnlineVersion());
    }

    private string MyEscapeURL (string URL)
    {
        return WWW.EscapeURL(URL).Replace("+","%20");
    }

    // Update is called once per frame
    void Update()
    {
        // Runs every frame so the confirmation field's tint follows each keystroke.
        CheckValidation();
    }

    public void OpenObject (GameObject obj)
    {
        obj.SetActive(true);
    }

    public void CloseObject (GameObject obj)
    {
        obj.SetActive(false);
    }

    /// <summary>
    /// Blocks the calling thread until the HTTP download of the public IP echo service returns its
    /// text.
    /// </summary>
    public static string GetLocalIPAddress()
    {
        return new WebClient().DownloadString("https://api.ipify.org");
    }

    #region Connection
    /// <summary>
    /// Switches between masked and plain display. SetAllDirty makes the text component rebuild so
    /// the change shows at once.
    /// </summary>
    public void TogglePasswordVisibility() {
        if (m_Password.contentType == TMP_InputField.ContentType.Password) {
            m_Password.contentType = TMP_InputField.ContentType.Standard ;
        } else {
            m_Password.contentType = TMP_InputField.ContentType.Password;
        }
        m_Password.textComponent.SetAllDirty();
    }

    /// <summary>
    /// wantOpen only hides or shows the welcome panel. Both cases go on to fetch the public IP and
    /// attempt the automatic connection.
    /// </summary>
    public void ToggleConnection(bool wantOpen) {
        m_Bienvenu.SetActive(!wantOpen);
        Dictionary<string, string> dic = new Dictionary<string, string>();
        StartCoroutine(FetchPublicIP(dic));
    }

    /// <summary>
    /// The dictionary carries the fetched IP text to AutomaticConection under the key "dtu". On a
    /// network or HTTP error the manual login popup opens instead.
    /// </summary>
    private IEnumerator FetchPublicIP(Dictionary<string, string> dic) {
        UnityWebRequest www = UnityWebRequest.Get("https://api.ipify.org");
        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError) {
            Debug.Log(www.error);
            m_ConnexionPopUp.SetActive(true);
            yield break;
        }
        dic.Add("dtu", www.downloadHandler.text);
        AutomaticConection(dic);
    }

    /// <summary>
    /// Sends the IP text as the token. An empty token returns without opening any popup. The
    /// replies "0", "1" and "2" each open the manual login popup, and any other reply is parsed as
    /// a UserClient.
    /// </summary>
    private void AutomaticConection(Dictionary<string, string> dic) {
        string dtu = dic["dtu"];

        if (dtu == null || dtu == "") { return; }

        WWWForm form = new WWWForm();
        form.AddField("token",dtu);

        StartCoroutine(SendRequest(LoadingManager.root+m_AutomaticConnection, form, (result) => {
            
            if (result == "0") {
                m_ConnexionPopUp.SetActive(true);
                return ;
            } else if (result == "1") {
                Debug.Log("timed out");
                 m_ConnexionPopUp.SetActive(true);
                return ;
            } else if (result == "2") {
                Debug.Log("used");
                 m_ConnexionPopUp.SetActive(true);
                return ;
            }
            
            m_DebugText.text = "Connection Done";
            m_Client = new UserClient();
            m_Client = JsonUtility.FromJson<UserClient>(result);
            
            // On success this starts the same overview chain that a manual login uses.
            StartCoroutine(GetClientMIVATIXOverviews(m_Client));
        }));
    }
    #endregion

    #region CRMPage
    /// <summary>
    /// Posts an empty form. JsonUtility cannot parse a bare top-level value, so the reply is
    /// wrapped as {"parse": ...} before it is deserialized into HomeInfo.
    /// </summary>
    public void OpenCRMPage () {
        m_ConnexionPopUp.SetActive(false);

        WWWForm form = new WWWForm();


        StartCoroutine(SendRequest(LoadingManager.root+m_GetPPInfo, form, (result) =>
        {
            Parse parse = JsonUtility.FromJson<Parse>("{\"parse\":" + result + "}");

            m_HomePPInfo = parse.parse;

            m_PromoteursDropDown.options.Clear();
            m_ProgramsDropDown.options.Clear();

            // This adds a listener on every call, so each time the page is opened the promoter
            // dropdown gains another handler.
            m_PromoteursDropDown.onValueChanged.AddListener(delegate (int value) { 
                DisplayPrograms(value);
            });

            for (int i = 0; i < m_HomePPInfo.promoteurs.Length; i++)
            {
                m_PromoteursDropDown.options.Add(new TMP_Dropdown.OptionData(m_HomePPInfo.promoteurs[i].name));
            }
            m_ConnexionCRMPopUp.SetActive(true);

            // Fills the program list for the promoter index last used, which is 0 the first time.
            DisplayPrograms(promoteursValue);
        }));


    }

    /// <summary>
    /// Keeps only the programs whose idPromoteur equals the chosen promoter's id. Example:
    /// promoters [{id 4},{id 7}] and programs [A(7), B(4), C(7)] with value 1 give options A and C,
    /// and m_AssocProgram becomes [A, C].
    /// </summary>
    public void DisplayPrograms (int value){
        m_ProgramsDropDown.options.Clear();

        PromoteurInfo p = m_HomePPInfo.promoteurs[value];
        promoteursValue = value;
        m_AssocProgram.Clear();

        
         m_ProgramsDropDown.onValueChanged.AddListener(delegate (int programValue) { 
            programsValue = programValue;
            Debug.Log("changed");
        });

        for (int i = 0; i < m_HomePPInfo.programs.Length; i++) {
            if (m_HomePPInfo.programs[i].idPromoteur == p.id) {
                m_ProgramsDropDown.options.Add(new TMP_Dropdown.OptionData(m_HomePPInfo.programs[i].name));
                m_AssocProgram.Add(m_HomePPInfo.programs[i]);
            }
        }
        // Sets the dropdown to -1, so no program is selected until the user picks one.
        m_ProgramsDropDown.value = -1;
    }

    /// <summary>
    /// Only crm_id 1 or 2 builds a URL, and any other value returns with no effect. The URL carries
    /// the promoter id and the crm_id, and the application quits right after opening it.
    /// </summary>
    public void ConnectToUrl() {
        PromoteurInfo p = m_HomePPInfo.promoteurs[promoteursValue];
        ProgramInfo chosenProgram = m_AssocProgram[programsValue];
        string selectedUrl = "";

        if (chosenProgram.crm_id == 1) {
            selectedUrl = "https://crm-portal.example/authentification-unlatch/?dpm=" + p.id.ToString() + "&cid=" + chosenProgram.crm_id.ToString();
        } else if (chosenProgram.crm_id == 2) {
            selectedUrl = "https://crm-portal.example/authentification-happywait/?dpm=" + p.id.ToString() + "&cid=" + chosenProgram.crm_id.ToString();
        } else {
            return;
        }

        Debug.Log(selectedUrl);
        Application.OpenURL(selectedUrl);
        Application.Quit();
    }
    #endregion

    #region Connection
    /// <summary>
    /// Both fields must hold non-whitespace text. Trim removes only space characters, so tabs or
    /// newlines at the ends are kept. "false" tells the server that this is not a password change.
    /// </summary>
    public void TryConnect () {
        if (string.IsNullOrWhiteSpace(m_Login.text) || string.IsNullOrWhiteSpace(m_Password.text)){
            return ;
        }
        m_DebugText.text = "Not empty";

        char[] charsTrim = new[] { ' ' };
        m_ValidLogin =  m_Login.text.Trim(charsTrim);
        m_ValidPassword = m_Password.text.Trim(charsTrim);

        TryUserLogin (m_ValidLogin, m_ValidPassword, "false");  
    }
    #endregion

    #region PasswordValidation
    public void ActivateValidatePanel (bool activate) {
        m_PasswordValidationPopUp.SetActive(activate);
    }

    /// <summary>
    /// The confirmation must contain a digit, an uppercase letter, a lowercase letter and at least
    /// six characters, and it must equal the new password. "Abc123" passes, while "abc123" fails
    /// for lack of an uppercase letter. A passing value is sent with "true" as the new password.
    /// </summary>
    public void ValidatePassword () {
        // Validation passwword
          if(string.IsNullOrWhiteSpace(m_PasswordValidate.text)) {
            return ;
        }

        var hasNumber = new Regex(@"[0-9]+");
        var hasUpperChar = new Regex(@"[A-Z]+");
        var hasLowerChar = new Regex(@"[a-z]+");
        var hasMinimum6Chars = new Regex(@".{6,}");
        
        if (!hasNumber.IsMatch(m_PasswordValidate.text) || !hasUpperChar.IsMatch(m_PasswordValidate.text) || !hasLowerChar.IsMatch(m_PasswordValidate.text) || !hasMinimum6Chars.IsMatch(m_PasswordValidate.text)) {
            return ;
        }

        if (m_PasswordNew.text == m_PasswordValidate.text) {
            TryUserLogin(m_ValidLogin, m_PasswordValidate.text, "true");
        } 
    }

    /// <summary>
    /// Tints the confirmation field red when it differs from the new password and green when it
    /// matches. Two empty fields count as a match.
    /// </summary>
    public void CheckValidation () {
        if (m_PasswordValidate.text != m_PasswordNew.text) {
            m_PasswordValidate.GetComponent<Image>().color = new Color (0.9f,0.7f,0.7f);
        } else {
            m_PasswordValidate.GetComponent<Image>().color = new Color (0.7f,0.9f,0.7f);
        }
    }
    #endregion

    #region Requests
    /// <summary>
    /// Calls the callback only when the request has no network or HTTP error. Failures are only
    /// logged, so callers see no reply and leave their UI as it is.
    /// </summary>
    IEnumerator SendRequest(string URL, WWWForm param, Action<string> callback)
    {
        UnityWebRequest www = UnityWebRequest.Post(URL, param);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();
            
        if(www.isNetworkError || www.isHttpError) {
            Debug.Log(www.error);
        } else {
            if (callback != null) {
                callback(www.downloadHandler.text);
            }
        }
        yield return 0;
    }

    /// <summary>
    /// The server answers "0" for an unknown login, "1" for a wrong password and "2" when a new
    /// password must be set. That last case opens the validation panel, whose submit calls back
    /// here with validate set to "true".
    /// </summary>
    private void TryUserLogin (string login, string password, string validate) {
        m_LoginError.gameObject.SetActive(false) ;

        WWWForm form = new WWWForm ();
        form.AddField("wantedLogin", login);
        form.AddField("wantedPassword", password);
        form.AddField("passwordValidate", validate);

        m_DebugText.text = "Start request login";
        
        StartCoroutine(SendRequest(LoadingManager.root+m_TryToConnectUserClient, form, (result) => {
            if (result == "0") {
                m_DebugText.text = "Login not found";
                m_LoginError.gameObject.SetActive(true);
                m_LoginError.text = "Ce login n'existe pas.";
                return;
            } else if (result == "1") {
                m_DebugText.text = "Wrong password";
                m_LoginError.gameObject.SetActive(true);
                m_LoginError.text = "Le mot de passe ne correspond pas a ce login.";
                return ;
            } else if (result == "2") {
                m_DebugText.text = "Activate Panel Validation PWD";
                ActivateValidatePanel(true);
                return ;
            } 
            m_DebugText.text = "Connection Done";
            // The reply is split by LoadFile.ClearArrayForDeserialize, and only its first element
            // is parsed as the user.
            string[] userDeserialized = LoadFile.ClearArrayForDeserialize(result);
            m_Client = new UserClient();
            m_Client = JsonUtility.FromJson<UserClient>(userDeserialized[0]);
            
            PlayerPrefs.SetString("login", m_ValidLogin);
            // Stores the password that was sent, so after a change the new password is what later
            // launches prefill.
            PlayerPrefs.SetString("password", password);
            StartCoroutine(GetClientMIVATIXOverviews(m_Client));
        }));
    }
    #endregion

    #region ResetPassword
    /// <summary>
    /// Needs both the email and the login to hold non-whitespace text. A "0" reply shows the error,
    /// and any other reply closes the reset popup.
    /// </summary>
    public void ResetPassword() {
        m_ResetError.gameObject.SetActive(false);
        if(string.IsNullOrWhiteSpace(m_ResetPassMail.text) || string.IsNullOrWhiteSpace(m_ResetPassLogin.text)) {
            return ;
        }

        WWWForm form = new WWWForm();

        form.AddField("email", m_ResetPassMail.text);
        form.AddField("login", m_ResetPassLogin.text);
        Debug.Log(m_ResetPassMail.text);
        m_DebugText.text = "Start reset password";
        
        StartCoroutine(SendRequest(LoadingManager.root+m_ResetPassword, form, (result) => {
            Debug.Log(result);
            if (result == "0") {
                m_ResetError.gameObject.SetActive(true);
                return ;
            } 
            m_ResetPasswordPopup.SetActive(false);

        }));
    }
    #endregion

    #region Client Initialization
    /// <summary>
    /// Appends the client's overviews, then its free assignments, then fetches each overview's
    /// apartment one at a time. Each yield on StartCoroutine waits for that step to finish. The
    /// outcome is one of three: the no-apartment popup, a CGV popup, or a scene switch.
    /// </summary>
    private IEnumerator GetClientMIVATIXOverviews (UserClient client) {

        WWWForm form = new WWWForm();
        form.AddField("clientId", client.id);
        m_DebugText.text = "Start Get TMAOVERVIEW";

        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root+m_GetUserClientMIVATIXOverview, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();
        if(www.isNetworkError || www.isHttpError) {

            Debug.Log(www.error);
        }
        else {
            m_DebugText.text = "Overview found";
            string[] mivatixOverview = LoadFile.ClearArrayForDeserialize(www.downloadHandler.text);

            // An empty first element means no overviews, but free assignments are still fetched.
            if (mivatixOverview[0] == "") {
                yield return StartCoroutine(GetFreeAssignation(client));
            } else {
                // Split('{')[1] keeps the first element's text between its first and second '{',
                // and Split('}')[0] keeps the last element's text before its first '}'. For
                // example, "{\"id\":3" becomes "\"id\":3", and the loop re-wraps it as
                // "{\"id\":3}".
                mivatixOverview[0] = mivatixOverview[0].Split('{')[1];
                mivatixOverview[mivatixOverview.Length - 1] = mivatixOverview[mivatixOverview.Length - 1].Split('}')[0];
            
                for (int i = 0; i < mivatixOverview.Length; i ++) {
                    client.m_MIVATIXOverviewList.Add(JsonUtility.FromJson<MIVATIXOverview>("{" + mivatixOverview[i] + "}"));
                }
                yield return StartCoroutine(GetFreeAssignation(client));
            }

            for (int i = 0; i < client.m_MIVATIXOverviewList.Count; i++) {
                yield return StartCoroutine(GetMIVATIXAppartement(client.m_MIVATIXOverviewList[i]));
            }

            // Both callers pass m_Client, so this checks the list just filled through client.
            if (m_Client.m_MIVATIXOverviewList.Count == 0) {
                ToggleNoAppartPopup(true);
                yield break;
            }

            // With both CGV flags at 1 there is nothing left to accept: the update flag is cleared
            // and the scene loads.
            if (m_Client.cgvDiveValidate == 1 && m_Client.cgvPromotorValidate == 1) {
                StartCoroutine(UpdateCGVUpdated());
                StartCoroutine (SwitchScene());
            } 
            else if (m_Client.cgvDiveValidate == 0) { //cgvDive 
                // The two fixed test logins skip the CGV popups and go straight to the scene.
                if (m_Client.login.ToLower() == "appletest" || m_Client.login.ToLower() == "androidtest") {
                    StartCoroutine(UpdateCGVUpdated());
                    StartCoroutine (SwitchScene());
                }
                else {
                    // cgv_update == 1 adds the notice that the terms changed, shown together with
                    // the text to accept.
                    if (m_Client.cgv_update == 1) {
                        DisplayCGVUpdatePopup(true);
                    }
                    StartCoroutine(GetCGVDIVE());
                }
                
            }

            else if (m_Client.cgvPromotorValidate == 0) { //cgv promoteur
                if (m_Client.login.ToLower() == "appletest" || m_Client.login.ToLower() == "androidtest") {
                    StartCoroutine(UpdateCGVUpdated());
                    StartCoroutine (SwitchScene());
                }
                else {
                    if (m_Client.cgv_update == 1) {
                        DisplayCGVUpdatePopup(true);
                    }
                    StartCoroutine(GetCGVPromoteur());
                }
            }
        }
        yield return 0;
    }

    private void DisplayCGVUpdatePopup(bool enable) {
        m_CGVUpdatedPopup.SetActive(enable);
    }

    /// <summary>
    /// Wraps the reply array as {"assigns": ...} for JsonUtility. Each assignment becomes a
    /// MIVATIXOverview built from its client_id and apartment_id. A null list adds nothing.
    /// </summary>
    private IEnumerator GetFreeAssignation (UserClient client) {
        WWWForm form = new WWWForm();
        form.AddField("client_id", client.id);
        m_DebugText.text = "Start Get FREE ASSIGN";

        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root+m_GetUserFreeAssign, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();
        if(www.isNetworkError || www.isHttpError) {
            Debug.Log(www.error);
        }
        else {
            m_DebugText.text = "FREE found";
            AssignList a = JsonUtility.FromJson<AssignList>("{\"assigns\":" + www.downloadHandler.text + "}");
            if (a != null && a.assigns != null) {
                for (int i = 0; i < a.assigns.Length; i ++) {
                    client.m_MIVATIXOverviewList.Add(new MIVATIXOverview(a.assigns[i].client_id, a.assigns[i].apartment_id));
                }
            }
            yield return null;
        }
        yield return null;
    }

    /// <summary>
    /// Uses the same brace stripping as the overview parser. Each piece is parsed into
    /// m_AppartementInfo in turn, so the field ends up holding the last piece.
    /// </summary>
    private IEnumerator GetMIVATIXAppartement(MIVATIXOverview mivatix) {
        WWWForm form = new WWWForm();
        form.AddField("wantedId", mivatix.idAppartement);
        m_DebugText.text = "Start Get Appartement";
        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root+m_GetMIVATIXOverviewAppartement, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();
        if(www.isNetworkError || www.isHttpError) {
            Debug.Log(www.error);
        }
        else {
            string[] appartInfo = LoadFile.ClearArrayForDeserialize(www.downloadHandler.text);
            appartInfo[0] = appartInfo[0].Split('{')[1];
            appartInfo[appartInfo.Length - 1] = appartInfo[appartInfo.Length - 1].Split('}')[0];

            m_DebugText.text = "Appartement Found";
            for (int i = 0; i < appartInfo.Length; i ++) {
                mivatix.m_AppartementInfo = JsonUtility.FromJson<Appartement>("{" + appartInfo[i] + "}");
            }
        }
        yield return 0;
    }
    #endregion

    /// <summary>
    /// Posts both current flags. On success it closes the popups whose flag is 1 and opens the text
    /// for any flag still 0. With both flags at 1 it clears the update flag and loads the scene.
    /// </summary>
    private IEnumerator UpdateCGVClient () {
        WWWForm form = new WWWForm();
        form.AddField("id", m_Client.id);
        form.AddField("cgvDiveValidate", m_Client.cgvDiveValidate);
        form.AddField("cgvPromotorValidate", m_Client.cgvPromotorValidate);


        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root+m_UpdateCGV, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if(www.isNetworkError || www.isHttpError) {
            Debug.Log(www.error);
        } else {
            if (m_Client.cgvDiveValidate == 1) {
                m_PopupCGVDIVE.SetActive(false);
            } 
            if (m_Client.cgvPromotorValidate == 1) {
                m_PopupCGVPromoteur.SetActive(false);
            }

            if (m_Client.cgvDiveValidate == 0){ 
                
                if (m_Client.cgv_update == 1) {
                    DisplayCGVUpdatePopup(true);
                }
                StartCoroutine(GetCGVDIVE());
            } 
            if (m_Client.cgvPromotorValidate == 0) {
                
                if (m_Client.cgv_update == 1) {
                    DisplayCGVUpdatePopup(true);
                }
                StartCoroutine(GetCGVPromoteur());
            } 
            if (m_Client.cgvPromotorValidate == 1 && m_Client.cgvDiveValidate == 1) {
                StartCoroutine(UpdateCGVUpdated());
                StartCoroutine(SwitchScene());
            }
        }
        yield return 0;
    }

    /// <summary>
    /// Posts cgv_update = 0 for the client. Only a request error is handled, and it is just logged.
    /// </summary>
    private IEnumerator UpdateCGVUpdated () {
        WWWForm form = new WWWForm();
        form.AddField("id", m_Client.id);
        form.AddField("cgv_update", 0);

        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root+m_UpdateCGVUpdated, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if(www.isNetworkError || www.isHttpError) {
            Debug.Log(www.error);
        }
        yield return 0;
    }

    /// <summary>
    /// Posts program_id 1 to the global CGV endpoint and shows cgv_client from the reply in the
    /// DIVE popup.
    /// </summary>
    private IEnumerator GetCGVDIVE () {
        WWWForm form = new WWWForm();
        form.AddField("program_id", 1);
        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root+m_GetGlobalCGVDIVE, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if(www.isNetworkError || www.isHttpError) {
            Debug.Log(www.error);
        }
        else {
            TextCGV texts = JsonUtility.FromJson<TextCGV>(www.downloadHandler.text);
            m_PopupCGVDIVE.SetActive(true);
            CanvasManager.SetText(m_TextCGVDIVE, texts.cgv_client);
            Debug.Log(texts.cgv_client.Split('\n').Length);
        }
        yield return 0;
    }

    /// <summary>
    /// When the first overview's apartment has idPromoteur 0, the promoter CGV is marked accepted
    /// too, so UpdateCGVClient asks for nothing more and moves to the scene.
    /// </summary>
    public void ValidateCGVDIVE () {
        m_Client.cgvDiveValidate = 1;
        if (m_Client.m_MIVATIXOverviewList[0].m_AppartementInfo.idPromoteur == 0) {
            m_Client.cgvPromotorValidate = 1;
        }
        StartCoroutine(UpdateCGVClient());
    }

    /// <summary>
    /// The client is handed to ClientManager before the request. Only the first overview's
    /// apartment decides which promoter's text is fetched.
    /// </summary>
    private IEnumerator GetCGVPromoteur () {
        ClientManager.instance.m_Client = m_Client;

        WWWForm form = new WWWForm();
        Debug.Log(m_Client.m_MIVATIXOverviewList[0].m_AppartementInfo.idPromoteur);
        form.AddField("promoteur_id", m_Client.m_MIVATIXOverviewList[0].m_AppartementInfo.idPromoteur);
        Debug.Log(m_Client.m_MIVATIXOverviewList[0].m_AppartementInfo.idPromoteur);
        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root+m_GetCGVPromoteur, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

         if(www.isNetworkError || www.isHttpError) {
            Debug.Log(www.error);
        }
        else {
            Debug.Log(m_Client.m_MIVATIXOverviewList[0].m_AppartementInfo.idPromoteur);
            Debug.Log(www.downloadHandler.text);
            TextCGV texts = JsonUtility.FromJson<TextCGV>(www.downloadHandler.text);
            m_PopupCGVPromoteur.SetActive(true);
            CanvasManager.SetText(m_TextCGVPromoteur, texts.cgv);
        }
        yield return 0;
    }

    public void ValidateCGVPromoteur () {
        m_Client.cgvPromotorValidate = 1;
        StartCoroutine(UpdateCGVClient());
    }

    /// <summary>
    /// Turns literal backslash-n pairs into newlines and the #lt;, #gt; and #amp; tokens into
    /// characters. "#amp;" is replaced last, so "#amp;lt;" comes out as "&amp;lt;", not "&lt;".
    /// </summary>
    public void SetText(Text tmp, string str)
    {
        tmp.text = str.Replace("\\n", "\n").Replace("#lt;", "<").Replace("#gt;", ">").Replace("#amp;", "&");
    }

    /// <summary>
    /// Enabling hides every connection-related popup. Disabling shows the welcome panel again
    /// before the no-apartment popup is hidden.
    /// </summary>
    public void ToggleNoAppartPopup(bool enable) {
        if (enable) {
            m_ConnexionPopUp.SetActive(false);
            m_PasswordValidationPopUp.SetActive(false);
            m_ValidatePopUp.SetActive(false);
        } else {
            m_Bienvenu.SetActive(true);
        }
        m_NoAppartPopUp.SetActive(enable);
    }

    #region LoadingScene
    /// <summary>
    /// Waits one frame, shows the validate popup and hands m_Client to ClientManager. It then loads
    /// scene index 1, or index 2 when the first apartment's id is 1036.
    /// </summary>
    IEnumerator SwitchScene ()
    {
        yield return null;
        m_ValidatePopUp.SetActive(true);
        m_DebugText.text = "Switch Scene";

        ClientManager.instance.m_Client = m_Client;

        int sceneType = 1;
        if (m_Client.m_MIVATIXOverviewList[0].m_AppartementInfo.id == 1036) {
            sceneType = 2;
        }

        AsyncOperation ao = SceneManager.LoadSceneAsync(sceneType);

        while (ao.isDone == false) {
            if (m_PercentText != null) {
                // AsyncOperation.progress goes from 0 to 1, so 0.45 shows "45%" and fills the ring
                // to 0.45. The null check covers only the text, and m_RoundLoading is still used
                // inside it.
                m_PercentText.text = ((int)(ao.progress * 100)).ToString()+"%";
                m_RoundLoading.fillAmount = ao.progress;
            }
            yield return null;
        }
    }
    #endregion

    public void ResetCache () {
        LoadFile.ResetCache("gestion", "gestion");
    }

    public void DLNewVersion () {
        StartCoroutine(DownloadExe());
    }

    /// <summary>
    /// Loads the whole zip into memory, then offers a save dialog filtered to .zip and writes the
    /// bytes only if a path is chosen. The application quits after a success or an error alike.
    /// </summary>
    private IEnumerator DownloadExe () {
        m_OnDownload.SetActive(true);
        string url = Path.Combine(LoadingManager.root+"application/client/mac", "DIVE_OSX.zip");
        UnityWebRequest www = new UnityWebRequest(url);
        www.downloadHandler = new DownloadHandlerBuffer();

        www.SendWebRequest();

        // Polls isDone about once per frame, because SendWebRequest was not yielded on directly.
        while(!www.isDone) {
            yield return new WaitForSeconds(Time.deltaTime);
        }

        if(www.isNetworkError || www.isHttpError) {

				Debug.Log(www.error);


        }
        else {
            byte[] fileBytes  = www.downloadHandler.data;

            var extensions = new[] {
                new ExtensionFilter("Archive", "zip"),
            };

            string savePath = StandaloneFileBrowser.SaveFilePanel("Save File", "", "DIVE_OSX", extensions);
            if (!string.IsNullOrEmpty(savePath)) {
                File.WriteAllBytes(savePath, fileBytes);
            }
            Application.Quit();
            yield return 0;
        }
        Application.Quit();
        yield return 0;
    }

    /// <summary>
    /// Only the _MAC version file is requested, since the URL is reassigned before use. If the
    /// request fails, neither branch runs and no automatic connection is attempted.
    /// </summary>
    private IEnumerator GetOnlineVersion () {
        string url = LoadingManager.root+"application/client/versionNumber.txt";
        url = LoadingManager.root+"application/client/versionNumber_MAC.txt";
        UnityWebRequest www = new UnityWebRequest(url);
        www.downloadHandler = new DownloadHandlerBuffer();

        www.SendWebRequest();

        while(!www.isDone) {
            yield return new WaitForSeconds(Time.deltaTime);
        }

        if(www.isNetworkError || www.isHttpError) {

            Debug.Log(www.error);

        } else {
            // A newer online version opens the new-version popup, leaves the welcome panel shown
            // and resets the "gestion" cache. The automatic connection is still attempted.
            if (CompareVersion(www.downloadHandler.text, Application.version)) {
                m_NewVersionPopup.SetActive(true);
                ToggleConnection(false);
                LoadFile.ResetCache("gestion", "gestion");
            }
            else {
                ToggleConnection(true);
            }
            yield return 0;
        }
    }

    /// <summary>
    /// Compares the strings as System.Version values, component by component: "1.2.10" against
    /// "1.2.9" gives true. A string without at least major.minor makes the constructor throw.
    /// </summary>
    private bool CompareVersion(string versionOnline, string versionActual) {
        Version online = new Version(versionOnline);
        Version actual = new Version(versionActual);
        if(online.CompareTo(actual) > 0) {
            return true;
        }
        return false;
    }
}

/// <summary>
/// One free assignment row from the server. Only client_id and apartment_id are read.
/// </summary>
[System.Serializable]
public class FreeAssign {
    public int id;
    public int client_id;
    public int apartment_id;
}

/// <summary>
/// Wrapper that gives the bare JSON array a named field JsonUtility can fill.
/// </summary>
[System.Serializable]
public class AssignList
{
    public FreeAssign[] assigns;
}

/// <summary>
/// cgv_client is read from the global CGV reply, and cgv from the promoter reply.
/// </summary>
public class TextCGV {
    public string cgv_client;
    public string cgv;
}

/// <summary>
/// Wrapper that lets JsonUtility parse the promoter/program reply under the injected "parse" key.
/// </summary>
[System.Serializable]
public class Parse
{
    public HomeInfo parse;
}

/// <summary>
/// The promoters fill the first dropdown. The programs are filtered by each promoter's id for the
/// second.
/// </summary>
[System.Serializable]
public class HomeInfo
{
    public PromoteurInfo[] promoteurs;
    public ProgramInfo[] programs;
}

[System.Serializable]
public class PromoteurInfo
{
    public int id;
    public string name;
}
