using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

public class CategoryJobTests
{
    // Une ligne du calendrier porte le nom de sa categorie et ouvre le mois de sa date limite (31.12.2027),
    // nom du mois et annee chacun dans son texte, la grille gardant ses 7 en-tetes de jours. Le cadenas d'une categorie
    // envoyee (ici le faux plafond) se montre sur son bouton, et sur lui seul.
    [Fact]
    public void CalendarRowOpensTheMonthOfItsDeadline()
    {
        using (Session session = new Session(s =>
        {
            JsonArray dossiers = JsonNode.Parse(File.ReadAllText(s.DataFile("db/mivatix.json"))).AsArray();
            dossiers.First(d => (int)d["id"] == 1)["plafond"]["state"] = 1;
            File.WriteAllText(s.DataFile("db/mivatix.json"), dossiers.ToJsonString());
        }))
        {
            session.Login();
            Assert.Contains("m_Locked", session.Run("show Canvas/m_FauxPlafondButton"));
            Assert.DoesNotContain("m_Locked", session.Run("show Canvas/m_CuisineButton"));
            session.Run("call CanvasManager.SelectFooterButton 1", "wait 0.5", "click Canvas/m_ContentCalendar/m_CalendarRight/m_CPrefab(Clone)", "wait 0.2");
            string shown = session.Run("show Canvas/m_ContentCalendar");
            Assert.Contains("Title \"Revetement de sol\"", shown);
            Assert.DoesNotContain("m_Expired", shown);
            Assert.Contains("Month \"Decembre\"", shown);
            Assert.Contains("Year \"2027\"", shown);
            // 7 en-tetes, 2 cases avant le mercredi 1er, 31 jours
            Assert.Equal(40, MIVATIXManager.instance.m_Calendar.m_ParentCalendar.transform.childCount);
        }
    }

    // Changer le modele d'une prise ajoutee met a jour sa ligne de changement de modele, s'applique sur demande aux prises
    // identiques, et Reset la supprime.
    [Fact]
    public void AddedSocketModelChangeKeepsOneRowThatResetRemoves()
    {
        using (Session session = new Session())
        {
            session.Login();
            AddObject(session, 1);
            string list = "Canvas/m_ElectriqueModifierPopup/m_LabelListPrefab(Clone)/";
            FurnitureBehaviour socket = ObjectManager.instance.m_ObjectsInfo.Single(f => f.name == "Prise 16A");
            session.Run("pick \"m_ObjNull/Prise 16A/Objet/Objet/Modele/Prise_0\"", "click Canvas/m_ElectriqueGeneralModifier", "click Canvas/m_ElectriqueModifierPopup/m_LabelTitlePrefab(Clone)",
                "click \"" + list + "List/Content/m_ObjectIterationPrefab(Clone)[1]\"");
            Assert.All(UnityEngine.Object.FindObjectsOfType<ObjectListIteration>(), row => Assert.False(row.m_InfoGO.activeSelf));
            session.Until(() => socket.m_ObjectInfo.id == 3);
            session.Run("click \"" + list + "Buttons/Validate\"");
            session.Until(() => (int?)Row(session, TypeModification.Modify)?["currentObjectID"] == 3);
            Assert.Equal(2, Rows(session, "elec").Count);
            // Les deux prises du modele de base de l'ajoutee, a 45 chacune, prennent le nouveau modele avec chacune sa ligne.
            Assert.Equal("Prix des modifications : \n 90€", CanvasManager.instance.m_PropagateElecPrice.text);
            session.Run("click Canvas/m_PropagateElecPanel/Oui");
            session.Until(() => Rows(session, "elec").Count(r => (int)r["modificationType"] == (int)TypeModification.Modify && (int)r["furnitureID"] != 0) == 2);
            Assert.All(new[] { "Prise_SEJO_01", "Prise_CHPA_01" }, name => Assert.Equal(3, ObjectManager.instance.m_ObjectsInfo.Single(f => f.name == name).m_ObjectInfo.id));

            session.Run("click Canvas/m_ElectriqueGeneralModifier", "click Canvas/m_ElectriqueModifierPopup/m_LabelTitlePrefab(Clone)", "click \"" + list + "Buttons/Reset\"");
            session.Until(() => !Rows(session, "elec").Any(r => (int)r["modificationType"] == (int)TypeModification.Modify && (int)r["furnitureID"] == 0));
        }
    }

    // Un interrupteur ajoute dans la chambre, hors de la sphere de l'etiquette de la fenetre, deplace au curseur, se valide
    // et sa ligne d'ajout prend la position, sans message d'erreur de remise en place ; la prise du sejour deplacee reste ou il
    // l'a mise, et sa ligne de deplacement garde sa base et cette position.
    [Fact]
    public void SwitchAndSocketMovedBySliderKeepTheirRows()
    {
        using (Session session = new Session())
        {
            session.Login();
            session.Run("call MIVATIXManager.OpenMIVATIX \"electrique\"", "wait 1", "mouse 400 300 down", "mouse 500 300 move", "mouse 600 300 move",
                "mouse 600 300 up", "call MIVATIXManager.CreateNewObject 2",
                "pick Appartement/Appartement/Appartement/Etage_0/Mur_MPeinture_03/full0/Mur_MPeinture_03_Wall_Full_right_0", "wait 3",
                "pick \"m_ObjNull/Interrupteur simple/Objet/Objet/Modele/Interrupteur_0\"", "wait 0.5", "slide Canvas/m_LeftRightSliderElectrique -0.3",
                "wait 0.5", "click Canvas/m_ValidatePositionButtonElectrique");
            session.Until(() => Row(session, TypeModification.Add) is JsonNode added && (double)added["currentPositionZ"] - (double)added["basePositionZ"] > 0.29);
            Assert.False(CanvasManager.instance.m_ResetPosErrorPopupEP.activeSelf);

            session.Run("pick m_ObjNull/Prise_SEJO_01/Objet/Objet/Modele/Prise_0", "wait 0.5",
                "slide Canvas/m_LeftRightSliderElectrique 0.5", "wait 0.5");
            FurnitureBehaviour socket = ObjectManager.instance.m_ObjectsInfo.Single(f => f.name == "Prise_SEJO_01");
            Assert.Equal(-1f, socket.transform.position.x, 2);

            session.Run("click Canvas/m_ValidatePositionButtonElectrique");
            session.Until(() => Row(session, TypeModification.Move) != null);
            JsonNode row = Row(session, TypeModification.Move);
            Assert.Equal(-1.5, (double)row["basePositionX"], 2);
            Assert.Equal(-1, (double)row["currentPositionX"], 2);
            Assert.Equal(-1f, socket.transform.position.x, 2);

            // La ligne de deplacement supprimee depuis Mon projet, la prise revient a sa base et y reste.
            session.Run("call CanvasManager.PopulateModificationList Elec",
                "click \"Canvas/m_ModificationScroll/m_Content/m_PieceTitlePrefab(Clone)[1]/m_ModificationElementPrefab(Clone)/m_DeleteButton\"", "wait 1");
            session.Until(() => Row(session, TypeModification.Move) == null);
            Assert.Equal(-1.5f, socket.transform.position.x, 2);
        }
    }

    // Les liens d'un interrupteur ajoute tiennent dans une seule ligne, qui part avec le dernier lien.
    [Fact]
    public void AddedSwitchLinksKeepOneRow()
    {
        using (Session session = new Session())
        {
            session.Login();
            AddObject(session, 2);
            string ceiling = "pick m_ObjNull/Plafonnier_SEJO_01/Objet/Objet/Modele/Plafonnier_0", socket = "pick m_ObjNull/Prise_SEJO_01/Objet/Objet/Modele/Prise_0";
            MIVATIXElectrique elec = (MIVATIXElectrique)MIVATIXManager.instance.GetMIVATIXParentByTag("electrique");
            session.Run("pick \"m_ObjNull/Interrupteur simple/Objet/Objet/Modele/Interrupteur_0\"", "wait 0.5", "call CanvasManager.ToggleLinkMenuElectric true", ceiling);
            session.Until(() => elec.m_ModificationList.Count == 3 && elec.m_ModificationList.All(m => m.id != 0));
            session.Run(socket);
            session.Until(() => Rows(session, "elec").Any(r => (string)r["linkedObject"] == "11/2/"));
            Assert.Single(Rows(session, "elec"), r => (int)r["modificationType"] == (int)TypeModification.LinkLampe);

            session.Run(ceiling, "wait 0.5", socket);
            session.Until(() => Row(session, TypeModification.LinkLampe) == null);
        }
    }

    // Un objet electrique ajoute (1 prise, 2 interrupteur) sur le mur peint du sejour, enregistre avec sa ligne de modele.
    private static void AddObject(Session session, int type)
    {
        session.Run("call MIVATIXManager.OpenMIVATIX \"electrique\"", "wait 1", "call MIVATIXManager.CreateNewObject " + type,
            "pick Appartement/Appartement/Appartement/Etage_0/Mur_MPeinture_01/full0/Mur_MPeinture_01_Wall_Full_right_0");
        MIVATIXElectrique elec = (MIVATIXElectrique)MIVATIXManager.instance.GetMIVATIXParentByTag("electrique");
        session.Until(() => elec.m_ModificationList.Count == 2 && elec.m_ModificationList.All(m => m.id != 0));
    }

    private static JsonArray Rows(Session session, string table)
    {
        return JsonNode.Parse(File.ReadAllText(session.DataFile("db/" + table + ".json"))).AsArray();
    }

    private static JsonNode Row(Session session, TypeModification type)
    {
        return Rows(session, "elec").FirstOrDefault(r => (int)r["modificationType"] == (int)type);
    }
}
