using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using DivePlayer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// L'accueil : version, connexions, mot de passe, appartements, CGV, portail CRM ; puis la liste des appartements et la vue.
public class HomeTests
{
    private const string Popup = "Canvas/HomeManager/";

    /// <summary>
    /// Returns the client row with this id from the data file. First throws if no row has that id.
    /// </summary>
    private static JsonNode Client(Session session, int id)
    {
        return JsonNode.Parse(File.ReadAllText(session.DataFile("db/client.json"))).AsArray().First(c => (int)c["id"] == id);
    }

    /// <summary>
    /// Uses activeInHierarchy, so a panel under an inactive parent counts as hidden.
    /// </summary>
    private static bool Shown(string path)
    {
        return PlayerHost.Find(path).activeInHierarchy;
    }

    // Une version plus recente en ligne ouvre sa fenetre ; l'archive est ecrite ou la boite de dialogue l'a dit, puis
    // l'application se ferme.
    [Fact]
    public void NewerVersionDownloadsTheZipWhereTheDialogAnswers()
    {
        // A unique temporary path keeps repeated runs apart. The file is deleted only after the
        // session is disposed.
        string saved = Path.Combine(Path.GetTempPath(), "dive-" + Guid.NewGuid().ToString("N") + ".zip");
        // Writing 1.1 before the session starts makes the online version newer than the running
        // one.
        using (Session session = new Session(s => File.WriteAllText(s.DataFile("www/application/client/versionNumber_MAC.txt"), "1.1")))
        {
            session.Until(() => Shown(Popup + "m_NewVersionPopup"));
            // The dialog answer is queued before the click that opens the save dialog. The reverse
            // order leaves the dialog unanswered.
            session.Run("dialog " + saved, "click " + Popup + "m_NewVersionPopup/Telecharger");
            session.Until(() => Engine.quitRequested);

            Assert.Equal(File.ReadAllBytes(session.DataFile("www/application/client/mac/DIVE_OSX.zip")), File.ReadAllBytes(saved));
        }
        File.Delete(saved);
    }

    // Le jeton de l'appareil encore valable connecte son client sans login et n'est plus bon ensuite.
    [Fact]
    public void DeviceTokenLogsInOnce()
    {
        // Resetting token_used to 0 before startup makes the device token valid again for this
        // run.
        using (Session session = new Session(s => File.WriteAllText(s.DataFile("db/client.json"),
            File.ReadAllText(s.DataFile("db/client.json")).Replace("\"token_used\":1", "\"token_used\":0"))))
        {
            // CanvasManager only exists after the login, so it is checked before "show" is called.
            session.Until(() => CanvasManager.instance != null && session.Run("show Canvas/m_ClientName").Contains("Jeanne Martin"));

            // After its one use the token is marked used again.
            Assert.Equal(1, (int)Client(session, 1)["token_used"]);
        }
    }

    // Seule la connexion s'ouvre ; un mauvais mot de passe le dit, et l'oeil montre le mot de passe tape.
    [Fact]
    public void WrongPasswordIsToldAndTheEyeShowsIt()
    {
        using (Session session = new Session())
        {
            session.Connect("acheteur", "faux");
            session.Until(() => Shown(Popup + "m_ConnexionPopUp/m_LoginError"));
            // The panel is captured before the eye is clicked, so the password still appears
            // masked.
            string home = session.Run("show " + Popup);
            session.Run("click " + Popup + "m_ConnexionPopUp/Oeil");

            Assert.Contains("m_LoginError \"Le mot de passe ne correspond pas a ce login.\"", home);
            Assert.Contains("Text \"****\"", home);
            // The login panel's own name is removed first, so the regex only fails on another
            // popup or the download panel.
            Assert.DoesNotMatch("(?i)popup|m_OnDownload", home.Replace("m_ConnexionPopUp", ""));
            Assert.Contains("Text \"faux\"", session.Run("show " + Popup + "m_ConnexionPopUp/m_Password"));
        }
    }

    // A la premiere connexion, le nouveau mot de passe confirme (champ rouge puis vert) est enregistre.
    [Fact]
    public void FirstLoginSetsTheNewPassword()
    {
        using (Session session = new Session())
        {
            string panel = Popup + "m_PasswordValidationPopUp/";
            session.Connect("nouveau", "Provisoire1");
            session.Until(() => Shown(panel + "Valider"));
            // The confirmation is first typed one character short, to capture the mismatch colour.
            session.Run("type " + panel + "m_PasswordNew Maison2027", "type " + panel + "m_PasswordValidate Maison202");
            Color mismatch = PlayerHost.Find(panel + "m_PasswordValidate").GetComponent<Image>().color;
            session.Run("type " + panel + "m_PasswordValidate Maison2027");
            Color match = PlayerHost.Find(panel + "m_PasswordValidate").GetComponent<Image>().color;
            session.Run("click " + panel + "Valider");
            session.Until(() => Shown(Popup + "m_NoAppartPopUp"));

            Assert.Equal(new Color(0.9f, 0.7f, 0.7f), mismatch);
            Assert.Equal(new Color(0.7f, 0.9f, 0.7f), match);
            Assert.Equal("Maison2027", (string)Client(session, 2)["password"]);
            Assert.Equal(1, (int)Client(session, 2)["password_set"]);
        }
    }

    // Un appartement attribue librement, sans dossier, fait la liste du client.
    [Fact]
    public void FreeAssignmentGivesTheApartment()
    {
        using (Session session = new Session())
        {
            session.Connect("visiteur", "Visite2026");
            session.Until(() => Shown(Popup + "m_PopupCGVDIVE"));
            HomeManager home = UnityEngine.Object.FindObjectOfType<HomeManager>();
            // m_Client is private and is read by reflection, so renaming the field breaks this
            // test.
            UserClient client = (UserClient)typeof(HomeManager).GetField("m_Client", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(home);

            MIVATIXOverview overview = Assert.Single(client.m_MIVATIXOverviewList);
            // An id of -1 marks an apartment assigned freely, with no dossier behind it.
            Assert.Equal(-1, overview.id);
            Assert.Equal("A01", overview.m_AppartementInfo.name);
        }
    }

    // Les CGV de DIVE puis du promoteur, signalees comme mises a jour, acceptees l'une apres l'autre ouvrent la vue.
    [Fact]
    public void AcceptingBothTermsOpensTheViewer()
    {
        using (Session session = new Session())
        {
            session.Connect("visiteur", "Visite2026");
            session.Until(() => Shown(Popup + "m_PopupCGVDIVE"));
            string first = session.Run("show " + Popup);
            // The "terms updated" notice is closed before the DIVE terms are accepted.
            session.Run("click " + Popup + "m_CGVUpdatedPopup/Fermer", "click " + Popup + "m_PopupCGVDIVE/Accepter");
            session.Until(() => Shown(Popup + "m_PopupCGVPromoteur"));
            string second = session.Run("show " + Popup);
            session.Run("click " + Popup + "m_PopupCGVPromoteur/Accepter");
            session.Until(() => CanvasManager.instance != null);

            Assert.Contains("m_CGVUpdatedPopup", first);
            Assert.Contains("Conditions générales d'utilisation de DIVE.", first);
            Assert.DoesNotContain("m_PopupCGVDIVE", second);
            Assert.Contains("Conditions générales de vente du promoteur.", second);
            JsonNode row = Client(session, 3);
            // Both terms are accepted and the update flag is cleared back to 0.
            Assert.Equal(new[] { 1, 1, 0 }, new[] { (int)row["cgvDiveValidate"], (int)row["cgvPromotorValidate"], (int)row["cgv_update"] });
        }
    }

    // Le portail CRM d'un programme suivi par le CRM 1 s'ouvre avec le promoteur, puis l'application se ferme.
    [Fact]
    public void CrmProgramOpensItsPortal()
    {
        using (Session session = new Session())
        {
            // No login happens here. The CRM path starts from the connection panel itself.
            session.Until(() => Shown(Popup + "m_ConnexionPopUp"));
            session.Run("click " + Popup + "m_ConnexionPopUp/CRM");
            session.Until(() => Shown(Popup + "m_ConnexionCRMPopUp"));
            // Entry 1 of the dropdown is the program followed by CRM 1, which gives dpm=1 and
            // cid=1 in the URL.
            session.Run("select " + Popup + "m_ConnexionCRMPopUp/m_ProgramsDropDown 1", "click " + Popup + "m_ConnexionCRMPopUp/Connexion");

            Assert.True(Engine.quitRequested);
            Assert.Contains("OpenURL: https://crm-portal.example/authentification-unlatch/?dpm=1&cid=1", session.Log);
        }
    }

    // "Rafraichir" vide le cache puis recharge l'appartement.
    [Fact]
    public void RefreshEmptiesTheCacheAndReloads()
    {
        using (Session session = new Session())
        {
            session.Login();
            string gestion = Path.Combine(Application.persistentDataPath, "gestion");
            string model = Path.Combine(gestion, "appartement", "a1", "a1model_appartement.gltf");
            // A marker file in the cache shows whether the cache was emptied.
            File.WriteAllText(Path.Combine(gestion, "ancien.txt"), "");
            // In the apartment list, button [2] is "Rafraichir" and button [3] is "Deconnexion".
            session.Run("click Canvas/ListeAppartements", "click Canvas/m_CanvasListAppart/m_ListAppart/m_AppartButtonPrefab(Clone)[2]");

            // The marker is checked right after the click. The reloaded model may come later, so
            // the test waits for it.
            Assert.False(File.Exists(Path.Combine(gestion, "ancien.txt")));
            session.Until(() => File.Exists(model));
        }
    }

    // "Deconnexion" ramene l'accueil sans les gestionnaires de la session precedente.
    [Fact]
    public void LogOutReturnsHome()
    {
        using (Session session = new Session())
        {
            session.Login();
            session.Run("click Canvas/ListeAppartements", "click Canvas/m_CanvasListAppart/m_ListAppart/m_AppartButtonPrefab(Clone)[3]");
            // Scene 0 is the home scene.
            session.Until(() => Engine.activeScene == 0 && Shown(Popup + "m_ConnexionPopUp"));

            // Single fails if the managers of the previous session survived beside the new ones.
            Assert.Single(UnityEngine.Object.FindObjectsOfType<ClientManager>());
            Assert.Single(UnityEngine.Object.FindObjectsOfType<MaterialManager>());
        }
    }

    // Au centre de l'ecran, que l'interface laisse a la vue, un glisser du bouton gauche tourne la camera autour de sa
    // cible et la molette l'en eloigne.
    [Fact]
    public void DragAndWheelAtTheScreenCentreOrbitAndZoom()
    {
        using (Session session = new Session())
        {
            session.Login();
            elronor.OrbitControls orbit = Camera.main.GetComponent<elronor.OrbitControls>();
            Vector3 before = orbit.transform.position - orbit.target.position;
            // 960,540 is the centre of a 1920 x 1080 screen. The drag is 100 pixels to the right.
            session.Run("mouse 960 540 down", "mouse 1060 540 move", "wait 0.3", "mouse 1060 540 up", "wait 0.3");
            Vector3 after = orbit.transform.position - orbit.target.position;
            Assert.True(Vector3.Angle(before, after) > 10);

            // The pointer moves back to the centre before the wheel so that the wheel reaches the
            // view.
            session.Run("mouse 960 540 move", "wheel -1", "wait 0.2");
            // Compared with the distance left by the drag, so only the wheel's effect counts.
            Assert.True(Vector3.Distance(orbit.transform.position, orbit.target.position) > after.magnitude);
        }
    }
}
