using elronor;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// L'interface de la visite telle que le client la parcourt : carrousels, plans, categories, vues et listes de choix.
public class ViewerSceneTests
{
    private static GameObject Find(string path)
    {
        return DivePlayer.PlayerHost.Find(path);
    }

    // La page du lot montre les deux images de l'appartement dans son carrousel ; sa fleche droite amene la seconde a
    // sa place et fait paraitre la fleche gauche. Un autre appartement montre les siennes une fois chacune.
    [Fact]
    public void ApartmentCarouselShowsItsImages()
    {
        using (Session session = new Session())
        {
            session.Login();
            session.Run("call CanvasManager.SelectFooterButton 0", "wait 0.5");
            Carousel carousel = CanvasManager.instance.m_CarouselAppartement;
            Assert.True(carousel.gameObject.activeInHierarchy);
            Assert.Equal(2, carousel.m_ListImage.Count);
            Assert.NotNull(carousel.m_ListImage[1].transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().sprite);

            string frame = "Canvas/m_ContentLotAppart/CarouselAppartement/";
            // On the first image there is nothing to the left, so the left arrow stays hidden.
            Assert.False(Find(frame + "m_LeftButton").activeSelf);
            session.Run("click " + frame + "m_RightButton", "wait 0.2");
            // A zero anchored position means the second image now sits in the visible slot.
            Assert.Equal(Vector2.zero, ((RectTransform)carousel.m_ListImage[1].transform).anchoredPosition);
            Assert.True(Find(frame + "m_LeftButton").activeSelf);
            Assert.False(Find(frame + "m_RightButton").activeSelf);

            // A02, choisi dans la liste, n'a qu'une image, chargee une fois ; la liste se ferme avec son cadre.
            session.Run("click Canvas/ListeAppartements", "click Canvas/m_CanvasListAppart/m_ListAppart/m_AppartButtonPrefab(Clone)[1]");
            Assert.False(CanvasManager.instance.m_ListAppart.activeInHierarchy);
            // The first wait only proves that loading started. The fixed wait that follows gives a
            // repeated load time to add a second image, which Assert.Single would then catch.
            session.Until(() => carousel.m_ListImage.Count > 0);
            session.Run("wait 3");
            Assert.Single(carousel.m_ListImage);
            // Rouverte, la liste montre le texte de l'appartement courant comme celui des autres.
            session.Run("click Canvas/ListeAppartements");
            string rows = session.Run("show Canvas/m_CanvasListAppart/m_ListAppart");
            Assert.Contains("Text \"A01\"", rows);
            Assert.Contains("Text \"A02\"", rows);
        }
    }

    // Les listes de choix, l'aide et la modification globale sont cachees au depart ; l'aide s'ouvre et se ferme avec son texte.
    [Fact]
    public void PopupsStartHiddenAndTheHelpClosesWithItsText()
    {
        using (Session session = new Session())
        {
            session.Login();
            string screen = session.Run("show Canvas");
            // A name missing from the show output means that element is hidden.
            Assert.All(new[] { "m_ElectriqueModifierPopup", "m_ModificationChoicePanelPorte", "m_GlobalModifPopup", "m_GlobalModifSwitch", "m_TutoText" },
                name => Assert.DoesNotContain(name, screen));
            session.Run("call CanvasManager.SetTutoText \"cloison\"");
            Assert.Contains("m_TutoText", session.Run("show Canvas/m_TutoPopup"));
            session.Run("call CanvasManager.ToggleTutoPopup false");
            Assert.DoesNotContain("m_TutoText", session.Run("show Canvas"));
        }
    }

    // Chaque bouton du pied de page ouvre sa page seule, prend la couleur active et envoie la page vue.
    [Fact]
    public void FooterButtonsOpenTheirPages()
    {
        using (Session session = new Session())
        {
            session.Login();
            CanvasManager canvas = CanvasManager.instance;
            GameObject[] pages = { canvas.m_ContentLotAppart, canvas.m_ContentCalendar, canvas.m_ContentConfigurator, canvas.m_ContentMyProject };
            // Iterating from the last button down ends on button 0. Its event is the one awaited
            // below, after the "Mon projet" event from the first click.
            for (int i = pages.Length - 1; i >= 0; i--)
            {
                session.Run("click Canvas/Footer/Buttons/m_FooterButton" + i);
                // Exactly one page may be active, and it must be the page at index i. A second
                // open page fails the sequence comparison.
                Assert.Equal(new[] { i }, Enumerable.Range(0, pages.Length).Where(p => pages[p].activeSelf));
                Assert.All(Enumerable.Range(0, pages.Length), b => Assert.Equal(b == i ? canvas.m_FooterActivateColor : canvas.m_FooterDesactivateColor,
                    Find("Canvas/Footer/Buttons/m_FooterButton" + b + "/Text").GetComponent<TMPro.TextMeshProUGUI>().color));
            }
            string events = session.DataFile("db/event.json");
            // Events reach the file asynchronously, so the test polls for the last one. The
            // earlier "Mon projet" event is then checked without waiting, which relies on events
            // being written in click order.
            session.Until(() => File.ReadAllText(events).Contains("\"label\":\"Accueil\""));
            Assert.Contains("\"label\":\"Mon projet\"", File.ReadAllText(events));
        }
    }

    // Le compteur d'images, cache au depart, s'affiche par Ctrl+K.
    [Fact]
    public void CtrlKShowsTheFrameCounter()
    {
        using (Session session = new Session())
        {
            session.Login();
            // While the counter is hidden, the show output is empty.
            Assert.Equal("", session.Run("show Canvas/m_FPSCount"));
            // Control must be held while K is pressed. The short wait lets the counter refresh its
            // text.
            session.Run("key LeftControl down", "key K press", "key LeftControl up", "wait 0.1");
            Assert.EndsWith(" FPS\"\n", session.Run("show Canvas/m_FPSCount"));
        }
    }

    // Choisir la variante : son prix va a l'en-tete et son plan s'ouvre en plein ecran.
    [Fact]
    public void ChosenVariantIsPricedAndItsPlanOpensFullScreen()
    {
        using (Session session = new Session())
        {
            session.Login();
            // First throws if no card has id 3, which fails the test before anything is clicked.
            ConfigurationCard variant = CanvasManager.instance.m_CarouselCloisonnement.GetComponentsInChildren<ConfigurationCard>().First(c => c.m_Configuration.id == 3);
            Assert.True(variant.gameObject.activeInHierarchy);
            variant.Check();
            variant.OpenPlan();
            session.Until(() => CanvasManager.instance.m_CarouselPlan.m_ListImage.Count == 1);
            // The extra wait gives the full-screen group time to settle before its alpha of 1 is
            // checked.
            session.Run("wait 0.5");

            // Only the digits are compared, so separators and the currency sign do not matter. For
            // example, "1 500 €" becomes "1500".
            Assert.Equal("1500", new string(CanvasManager.instance.m_MIVATIXHeaderPrice.text.Where(char.IsDigit).ToArray()));
            CanvasGroup fullScreen = CanvasManager.instance.m_FSPlan.transform.parent.GetComponent<CanvasGroup>();
            Assert.True(fullScreen.gameObject.activeInHierarchy);
            Assert.Equal(1f, fullScreen.alpha);
        }
    }

    // Fermer les cloisons en ouvrant une autre categorie laisse l'interface allumee.
    [Fact]
    public void CategoriesOpenOneAfterAnother()
    {
        using (Session session = new Session())
        {
            session.Login();
            session.Run("call MIVATIXManager.OpenMIVATIX \"cloison\"", "wait 1", "call MIVATIXManager.OpenMIVATIX \"sol\"", "wait 1");
            Assert.Equal(TypeMIVATIX.Sol, MIVATIXManager.instance.mivatix_active);
            Assert.True(CanvasManager.instance.gameObject.activeInHierarchy);
            // Opening sol after cloison must leave the surface canvas closed, while the canvas
            // itself stays on.
            Assert.False(CanvasManager.instance.m_SurfaceCanvas.gameObject.activeInHierarchy);

            session.Run("call MIVATIXManager.OpenMIVATIX \"peinture\"", "wait 1");
            // The "peinture" tag is expected to make Mur the active type, not a type named after
            // the tag.
            Assert.Equal(TypeMIVATIX.Mur, MIVATIXManager.instance.mivatix_active);
            Assert.True(CanvasManager.instance.m_MIVATIXHeaderPrice.gameObject.activeInHierarchy);
        }
    }

    // Passer a la premiere personne ferme les cloisons mais garde l'interface.
    [Fact]
    public void FirstPersonWithPartitionsOpenKeepsTheInterface()
    {
        using (Session session = new Session())
        {
            session.Login();
            session.Run("call MIVATIXManager.OpenMIVATIX \"cloison\"", "wait 1", "call LoadFile.ChangeCameraView", "wait 2");
            Assert.Equal(InputController.InputMode.FPS, InputController.instance.currentView);
            Assert.False(MIVATIXManager.instance.GetMIVATIXParentByTag("cloison").isActivate);
            Assert.True(CanvasManager.instance.m_ClientName.gameObject.activeInHierarchy);
        }
    }

    // La photo d'un article du catalogue s'ouvre en plein ecran depuis la liste des prises.
    [Fact]
    public void CataloguePhotoOpensFullScreen()
    {
        using (Session session = new Session())
        {
            session.Login();
            session.Run("call MIVATIXManager.OpenMIVATIX \"electrique\"", "wait 1.5", "pick m_ObjNull/Prise_SEJO_01", "wait 0.5",
                "click Canvas/m_ElectriqueGeneralModifier", "wait 0.5",
                "click Canvas/m_ElectriqueModifierPopup/m_LabelTitlePrefab(Clone)",
                "call Canvas/m_ElectriqueModifierPopup/m_LabelListPrefab(Clone)/List/Content/m_ObjectIterationPrefab(Clone) ObjectListIteration.OpenFullscreenImage");
            // The loading text hides once the photo request ends. Only then is the sprite checked.
            session.Until(() => !CanvasManager.instance.m_ApercuLoadingText.gameObject.activeSelf);

            Assert.True(CanvasManager.instance.m_FSPlan.gameObject.activeInHierarchy);
            Assert.NotNull(CanvasManager.instance.m_FSPlan.overrideSprite);
        }
    }

    // La prise du sejour va sur un mur de la chambre, l'arrivee d'eau sur un mur de la salle de bain : une ligne de
    // deplacement chacune, dont la base est la ou l'objet etait. Supprimees depuis Mon projet, chacun y revient, tourne
    // comme avant, et y reste.
    [Fact]
    public void ObjectsMovedToAnotherWallKeepOneRowThatMonProjetUndoes()
    {
        using (Session session = new Session())
        {
            session.Login();
            string wall = "pick Appartement/Appartement/Appartement/Etage_0/Mur_MPeinture_0";
            string delete = "click \"Canvas/m_ModificationScroll/m_Content/m_PieceTitlePrefab(Clone)/m_ModificationElementPrefab(Clone)/m_DeleteButton\"";
            // The transforms are taken before anything moves, so the same objects can be checked
            // once their rows are deleted.
            Transform socket = Find("m_ObjNull/Prise_SEJO_01").transform, inlet = Find("m_ObjNull/ArriveeEau_SEJO_01").transform;
            session.Run("call MIVATIXManager.OpenMIVATIX \"electrique\"", "wait 1.5", "pick m_ObjNull/Prise_SEJO_01", "call CanvasManager.ToggleChangePieceElectricPopup true",
                wall + "3/full0/Mur_MPeinture_03_Wall_Full_left_0", "call InputController.OnUnselectObject", "call MIVATIXManager.CloseMIVATIX",
                "call MIVATIXManager.OpenMIVATIX \"plomberie\"", "wait 1.5", "pick m_ObjNull/ArriveeEau_SEJO_01", "call CanvasManager.ToggleChangePiecePlomberiePopup true",
                wall + "7/full0/Mur_MPeinture_07_Wall_Full_right_0", "call InputController.OnUnselectObjectPlomberie", "call MIVATIXManager.CloseMIVATIX", "wait 2");
            string elec = session.DataFile("db/elec.json"), water = session.DataFile("db/plomberie.json");
            // The data files may not exist until the first modification is saved.
            session.Until(() => File.Exists(elec) && File.Exists(water));

            // Single fails if several picks or saves of the same object left more than one row.
            // Each moved object must keep exactly one move row.
            JsonNode move = JsonNode.Parse(File.ReadAllText(elec)).AsArray().Single();
            Assert.Equal(2, (int)move["modificationType"]);
            Assert.Equal("Chambre parentale", (string)move["emplacement"]);
            Assert.Equal(-1.5, (double)move["basePositionX"], 2);
            Assert.Equal(0, (double)move["base_rotation_y"], 2);
            // The drop point on the wall comes from a pick, so only a narrow range is required
            // here rather than an exact value.
            Assert.InRange((double)move["currentPositionX"], -6.67, -6.64);
            move = JsonNode.Parse(File.ReadAllText(water)).AsArray().Single();
            Assert.Equal(-3, (double)move["basePositionX"], 2);
            Assert.Equal(-7.94, (double)move["currentPositionX"], 2);

            // Each list is repopulated before deleting, because the delete path always targets the
            // first modification row shown.
            session.Run("call CanvasManager.PopulateModificationList Elec", delete, "call CanvasManager.PopulateModificationList Plom", delete, "wait 3");
            // A sum of zero requires both files to be emptied, not just one of them.
            session.Until(() => JsonNode.Parse(File.ReadAllText(elec)).AsArray().Count + JsonNode.Parse(File.ReadAllText(water)).AsArray().Count == 0);
            Assert.Equal(-1.5f, socket.position.x, 2);
            Assert.Equal(0f, socket.localEulerAngles.y, 1);
            Assert.Equal(-3f, inlet.position.x, 2);
        }
    }
}
