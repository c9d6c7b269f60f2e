using System.IO;
using System.Linq;
using DivePlayer;
using UnityEngine;
using Xunit;

public class SampleJobTests
{
    // Les deux options du programme : cocher la premiere l'enregistre, l'envoi la met dans le courriel et ferme la fenetre.
    [Fact]
    public void TickedOptionIsSavedAndMailed()
    {
        using (Session session = new Session())
        {
            session.Login();
            session.Run("call MIVATIXManager.OpenMIVATIX \"option\"", "wait 0.5");
            // Elements with no current option, or with an id of 0 or less, are left out, because
            // the lifted comparison with a null id is false. The two remaining names must come in
            // this order.
            OptionElement[] options = Object.FindObjectsOfType<OptionElement>().Where(o => o.m_CurrentOption?.id > 0).ToArray();
            Assert.Equal(new[] { "Cuisine équipée", "Volets roulants motorisés" }, options.Select(o => o.m_Context.text));

            session.Run("click Canvas/m_OptionContent/m_OptionPrefab(Clone)/m_Toggle");
            MIVATIXOptions script = (MIVATIXOptions)MIVATIXManager.instance.GetMIVATIXParentByTag("option");
            // A non-zero id is awaited, not just one entry, so the mail is sent only once the
            // choice has its id back.
            session.Until(() => script.m_ModificationList.Count == 1 && script.m_ModificationList[0].id != 0);
            session.Run("call MIVATIXOptions.SendMail");

            // event.json may not exist yet, so File.Exists is checked first; reading the file
            // alone could throw FileNotFoundException.
            session.Until(() => File.Exists(session.DataFile("db/event.json")) && File.ReadAllText(session.DataFile("db/event.json")).Contains("custom_mail"));
            Assert.Contains("\"custom_id\":1,\"user_id\":1", File.ReadAllText(session.DataFile("db/option_choice.json")));
            Assert.Contains("\"kind\":\"custom_mail\",", File.ReadAllText(session.DataFile("db/event.json")));
            // Sending the mail also closes the options popup.
            Assert.False(CanvasManager.instance.m_OptionPopup.activeSelf);
        }
    }

    // L'etiquette personnalisable du sol : l'activer enregistre la modification et l'ajoute au total, la desactiver l'enleve.
    [Fact]
    public void CustomLabelSwitchesOnAndOff()
    {
        using (Session session = new Session())
        {
            session.Login();
            session.Run("call MIVATIXManager.OpenMIVATIX \"sol\"", "wait 1.5", "pick \"m_LabelNull/m_LabelAutre/Plancher chauffant\"", "wait 0.5");
            // The total is shown with a space as the thousands separator, so 2400 reads "2 400 €".
            Assert.Contains("m_GlobalModifPrice \"2 400 €\"", session.Run("show Canvas/m_GlobalModifPopup/m_GlobalModifPrice"));

            session.Run("click Canvas/m_GlobalModifPopup/m_GlobalModifSwitch");
            session.Until(() => MIVATIXManager.instance.m_GlobalModifications.Count == 1 && MIVATIXManager.instance.m_GlobalModifications[0].id != 0);
            // The dossier file is read again at every frame until the server has written the new
            // total.
            session.Until(() => session.Dossier()["sol"]["price"].GetValue<double>() == 2400);
            Assert.Contains("\"label_id\":30,\"modif_price\":2400", File.ReadAllText(session.DataFile("db/global_modification.json")));

            session.Run("click Canvas/m_GlobalModifPopup/m_GlobalModifSwitch");
            session.Until(() => MIVATIXManager.instance.m_GlobalModifications.Count == 0);
            session.Until(() => session.Dossier()["sol"]["price"].GetValue<double>() == 0);
            // Switching off removes the row from the file rather than keeping it with a zero
            // price.
            Assert.DoesNotContain("label_id", File.ReadAllText(session.DataFile("db/global_modification.json")));
        }
    }

    // Les deux rendus 360 du client sont listes ; en ouvrir un charge l'image et masque le pied de page, revenir le rend.
    [Fact]
    public void RenderOpensAndReturns()
    {
        using (Session session = new Session())
        {
            session.Login();
            string list = session.Run("show Canvas/m_360ButtonParent");
            Assert.Contains("Text \"Chambre 21/11/2026 09:15\"", list);
            Assert.Contains("Text \"Sejour 20/11/2026 14:30\"", list);

            session.Run("click Canvas/m_360ButtonParent/m_360ButtonPrefab(Clone)");
            // The sphere may still hold another texture; only a Texture2D one pixel wide counts as
            // the loaded render here.
            session.Until(() => CanvasManager.instance.m_360RenderSphere.material.mainTexture is Texture2D loaded && loaded.width == 1);
            Assert.True(InputController.instance.in360);
            // An empty "show" output means the footer is hidden while in 360.
            Assert.Equal("", session.Run("show Canvas/Footer"));

            session.Run("call LoadFile.ReturnFrom360");
            Assert.False(InputController.instance.in360);
            Assert.Contains("m_FooterButton2", session.Run("show Canvas/Footer"));
            // Returning also puts input back in orbit mode.
            Assert.Equal(InputController.InputMode.ORBIT, InputController.instance.m_InputMode);
        }
    }

    // La visionneuse seule (--import) : le modele, ses meubles par nom d'objet et ses etiquettes, la camera sur la vue exterieure puis interieure.
    [Fact]
    public void StandaloneViewerLoadsTheApartmentAndItsLabels()
    {
        // Les etiquettes de choix de la salle de bain rejoignent la categorie salle de bain, absente de cette visionneuse.
        Scenes.import = "1/1/1/1";
        // Scenes.import is static, so finally puts it back to null even when an assertion fails.
        // Later sessions would otherwise start in the viewer.
        try
        {
            using (Session session = new Session())
            {
                // Waits for every label except the bathroom choices to load, and for Prise_0 to be
                // listed, so the furniture is in place before positions are read.
                session.Until(() => Object.FindObjectsOfType<LabelComponent>().Length > 0 && Object.FindObjectsOfType<LabelComponent>().All(l => l.m_IsLoaded || l.m_Label.type == (int)LabelType.SelectionSDB)
                    && session.Run("show ObjNull").Contains("Prise_0"));
                LabelComponent floor = Object.FindObjectsOfType<LabelComponent>().First(l => l.m_Label.id == 1);
                Assert.Equal("Sol_SEJO_01", floor.m_AllSurfaces.Single().name);
                Assert.Equal(new[] { 1, 2 }, floor.m_AllMaterial.Select(m => m.id));
                Assert.Contains("Porte_0 @(-4, 0, 1.95)", session.Run("show ObjNull"));
                Assert.Equal(new Vector3(-3.5f, -2f, 2f), Object.FindObjectOfType<Light>().transform.position);
                // Camera positions are checked to within 0.01 units.
                Assert.True(Vector3.Distance(new Vector3(-1, 12, 10), Camera.main.transform.position) < 0.01f);

                session.Run("call ImportAppartement.ChangeCameraView", "wait 0.5");
                Assert.True(Vector3.Distance(new Vector3(-2, 1.6f, 1), Camera.main.transform.position) < 0.01f);
            }
        }
        finally
        {
            Scenes.import = null;
        }
    }
}
