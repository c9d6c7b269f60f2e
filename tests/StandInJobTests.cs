using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using DivePlayer;
using TMPro;
using UnityEngine;
using Xunit;

// Les travaux qui passent par les remplacants : mot de passe oublie, plans envoyes, contacts, adresses des modeles.
public class StandInJobTests
{
    private const string Etage = "Appartement/Appartement/Appartement/Etage_0/";

    private static string Mouse(Vector3 world, string how)
    {
        Vector3 screen = Camera.main.WorldToScreenPoint(world);
        // InvariantCulture keeps a dot as the decimal separator; under a French culture the
        // coordinates would be written with commas.
        return string.Format(CultureInfo.InvariantCulture, "mouse {0} {1} {2}", screen.x, screen.y, how);
    }

    // La cloison du sejour tiree de sa poignee droite, puis le deplacement valide.
    private static void MovePartition(Session session)
    {
        session.Run("call MIVATIXManager.OpenMIVATIX \"cloison\"", "wait 1.5", "pick " + Etage + "Mur_Mint_01", "call CloisonManager.OnSelectDeplacer");
        Transform handle = PlayerHost.Find("MovementHandlers/Right").transform;
        Vector3 from = handle.position;
        // All three positions are computed before Run executes anything, from the camera as it is
        // at that moment. The drag goes one unit along the handle's right axis, and the button
        // stays down through "wait 6" before release.
        session.Run(Mouse(from, "down"), Mouse(from + handle.right, "move"), "wait 6", Mouse(from + handle.right, "up"), "wait 1",
            "call CloisonManager.OnValidateDeplacer");
    }

    // Mot de passe oublie : le serveur en donne un provisoire, envoye par mail ; s'y connecter ouvre le choix d'un nouveau.
    [Fact]
    public void ResetPasswordThenLoginWithTheMailedOneAsksForANewOne()
    {
        using (Session session = new Session())
        {
            const string Home = "Canvas/HomeManager/";
            session.Until(() => PlayerHost.Find(Home + "m_ConnexionPopUp").activeInHierarchy);
            session.Run("click " + Home + "m_ConnexionPopUp/MotDePasseOublie", "type " + Home + "m_ResetPasswordPopup/m_ResetPassMail acheteur@example.com",
                "type " + Home + "m_ResetPasswordPopup/m_ResetPassLogin acheteur", "click " + Home + "m_ResetPasswordPopup/Envoyer");
            session.Until(() => !PlayerHost.Find(Home + "m_ResetPasswordPopup").activeSelf);
            // The first entry of client.json is the sample client; its saved password must have
            // changed.
            JsonNode client = JsonNode.Parse(File.ReadAllText(session.DataFile("db/client.json")))[0];
            string password = (string)client["password"];
            Assert.NotEqual("Dive2026", password);
            // The mail event must carry the same password that was saved.
            Assert.Contains("\"mail\":\"acheteur@example.com\",\"password\":\"" + password + "\"", File.ReadAllText(session.DataFile("db/event.json")));

            session.Connect("acheteur", password);
            // Connecting with the temporary password opens the new-password popup.
            session.Until(() => PlayerHost.Find(Home + "m_PasswordValidationPopUp").activeSelf);
            Assert.Equal("Activate Panel Validation PWD", PlayerHost.Find(Home + "m_DebugText").GetComponent<TMP_Text>().text);
        }
    }

    // La bibliotheque adossee a la cloison deplacee la suit ; le contact avec la cloison choisie lui vaut sa ligne Move.
    [Fact]
    public void FurnitureAgainstAMovedPartitionGetsItsMoveRecord()
    {
        using (Session session = new Session())
        {
            session.Login();
            Transform bookcase = PlayerHost.Find("m_ObjNull/Bibliotheque_SEJO_01").transform;
            float start = bookcase.position.x;
            MovePartition(session);
            string saved = session.DataFile("db/couleur.json");
            // File.Exists is checked first, since the file may not exist before the first
            // modification.
            session.Until(() => File.Exists(saved) && File.ReadAllText(saved).Contains("\"furniture_id\":23"));
            JsonNode move = JsonNode.Parse(File.ReadAllText(saved)).AsArray().Single(m => (int)m["furniture_id"] == 23);
            Assert.Equal((int)TypeModification.Move, (int)move["modification_type"]);
            // The bookcase must move at least 0.05 along x; the message shows the actual position.
            Assert.True(bookcase.position.x > start + 0.05f, bookcase.position.x.ToString(CultureInfo.InvariantCulture));
            // The saved pos_x must match the bookcase's position to three decimals.
            Assert.Equal(bookcase.position.x, (float)move["pos_x"], 3);
        }
    }

    // Une finition choisie pour les facades de la bibliotheque, puis la cloison deplacee : remettre la finition n'efface que sa
    // ligne, le deplacement de la bibliotheque reste.
    [Fact]
    public void FurnitureFinishResetKeepsItsMoveRecord()
    {
        using (Session session = new Session())
        {
            session.Login();
            const string Panel = "Canvas/m_ModificationChoicePanelPorte/";
            string[] facades = { "call MIVATIXManager.OpenMIVATIX \"couleur\"", "wait 2",
                "pick m_ObjNull/Bibliotheque_SEJO_01/Objet/Objet/Modele/Facades_0", "wait 1", "click " + Panel + "m_LabelTitlePrefab(Clone)[1]" };
            // The same commands reopen the facades list later for the reset.
            session.Run(facades);
            session.Run("click " + Panel + "m_LabelListPrefab(Clone)[1]/List/Content/m_LabelIterationPrefab(Clone)[1]",
                "click " + Panel + "m_LabelListPrefab(Clone)[1]/Buttons/Validate");
            string saved = session.DataFile("db/couleur.json");
            // Waits for the finish row to be saved before moving the partition, so both rows
            // exist.
            session.Until(() => File.Exists(saved) && File.ReadAllText(saved).Contains("\"material_id\":12"));
            MovePartition(session);
            session.Until(() => File.ReadAllText(saved).Contains("\"modification_type\":" + (int)TypeModification.Move));

            session.Run(facades);
            session.Run("click " + Panel + "m_LabelListPrefab(Clone)[1]/Buttons/Reset");
            session.Until(() => !File.ReadAllText(saved).Contains("\"material_id\":12"));
            // Single: after the reset exactly one row, the move, is left.
            JsonNode move = JsonNode.Parse(File.ReadAllText(saved)).AsArray().Single();
            Assert.Equal((int)TypeModification.Move, (int)move["modification_type"]);
        }
    }

    // Une arrivee d'eau ajoutee sur un mur de la zone de plomberie : son modele vient du dossier des modeles, elle est posee
    // au pied de ce mur, tournee vers la salle de bain, et enregistree avec sa piece.
    [Fact]
    public void AddedWaterInletIsPlacedOnTheWallAndSaved()
    {
        using (Session session = new Session())
        {
            session.Login();
            session.Run("call MIVATIXManager.OpenMIVATIX \"plomberie\"", "wait 1.5", "call MIVATIXManager.CreateNewObject 8",
                "pick " + Etage + "Mur_MPeinture_07/full0/Mur_MPeinture_07_Wall_Full_right_0");
            string saved = session.DataFile("db/plomberie.json");
            // Waits for baseObjectID 824 in the saved file before reading the object's position.
            session.Until(() => File.Exists(saved) && File.ReadAllText(saved).Contains("\"baseObjectID\":824"));
            Vector3 inlet = PlayerHost.Find("m_ObjNull/Arrivée d'eau").transform.position;
            // y is checked to 0.001, and x and z to 0.01.
            Assert.Equal(-7.94f, inlet.x, 2);
            Assert.Equal(0.01f, inlet.y, 3);
            Assert.Equal(0.11f, inlet.z, 2);
            Assert.Contains("\"emplacement\":\"Salle de bain\"", File.ReadAllText(saved));
        }
    }

    // La demande envoyee apres un deplacement de cloison : les plans SVG, legende et modifications numerotees comprises, vont a
    // generate_pdf.php qui les garde.
    [Fact]
    public void SendingARequestExportsThePlansToTheServer()
    {
        using (Session session = new Session())
        {
            session.Login();
            MovePartition(session);
            MIVATIXCloison cloison = (MIVATIXCloison)MIVATIXManager.instance.GetMIVATIXParentByTag("cloison");
            session.Until(() => cloison.m_ModificationList.Any(m => m.id != 0));
            session.Run("call CanvasManager.PopulateModificationList Cloi", "click Canvas/m_SendRequest");

            string plans = session.DataFile("www/library/architecture/p1/i1/b1/a1/plans");
            // The generation text ends with "END\n" once finished; the SVG files are listed only
            // then.
            session.Until(() => CanvasManager.instance.m_TextPlanGeneration.text.EndsWith("END\n"));
            string[] svgs = Directory.GetFiles(plans, "*.svg");
            Assert.Equal(2, svgs.Length);
            Assert.Contains(svgs, f => File.ReadAllText(f).Contains("<image x=\"64\" y=\"715\" width=\"889\" height=\"87\" href=\"data:image/png;base64,"));
            // Modification numbers start at 1, so the pattern refuses 0 and leading zeros.
            Assert.Contains(svgs, f => Regex.IsMatch(File.ReadAllText(f), ">[1-9][0-9]*- Deplacement de cloison</text>"));
        }
    }
}
