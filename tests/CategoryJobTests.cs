using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

public class CategoryJobTests
{
    // J19/J62 : une ligne du calendrier porte le nom de sa categorie et ouvre le mois de sa date limite (31.12.2027),
    // nom du mois et annee chacun dans son texte, la grille gardant ses 7 en-tetes de jours.
    [Fact]
    public void CalendarRowOpensTheMonthOfItsDeadline()
    {
        using (Session session = new Session())
        {
            session.Login();
            session.Run("call CanvasManager.SelectFooterButton 1", "wait 0.5", "click Canvas/m_ContentCalendar/m_CalendarRight/m_CPrefab(Clone)", "wait 0.2");
            string shown = session.Run("show Canvas/m_ContentCalendar");
            Assert.Contains("Title \"Revetement de sol\"", shown);
            Assert.Contains("Month \"Decembre\"", shown);
            Assert.Contains("Year \"2027\"", shown);
            // 7 en-tetes, 2 cases avant le mercredi 1er, 31 jours
            Assert.Equal(40, MIVATIXManager.instance.m_Calendar.m_ParentCalendar.transform.childCount);
        }
    }

    // J41 : changer le modele d'une prise ajoutee met a jour sa ligne de changement de modele, et Reset la supprime.
    [Fact]
    public void AddedSocketModelChangeKeepsOneRowThatResetRemoves()
    {
        using (Session session = new Session())
        {
            session.Login();
            AddObject(session, 1);
            string list = "Canvas/m_ElectriqueModifierPopup/m_LabelListPrefab(Clone)/";
            session.Run("pick \"m_ObjNull/Prise 16A/Objet/Objet/Modele/Prise_0\"", "click Canvas/m_ElectriqueGeneralModifier",
                "click \"" + list + "List/Content/m_ObjectIterationPrefab(Clone)#1\"", "wait 1", "click \"" + list + "Buttons/Validate\"", "wait 1");
            JsonArray rows = Rows(session, "elec");
            Assert.Equal(2, rows.Count);
            Assert.Equal(3, (int)rows.Single(r => (int)r["modificationType"] == (int)TypeModification.Modify)["currentObjectID"]);

            session.Run("click Canvas/m_ElectriqueGeneralModifier", "click \"" + list + "Buttons/Reset\"", "wait 1");
            Assert.DoesNotContain(Rows(session, "elec"), r => (int)r["modificationType"] == (int)TypeModification.Modify);
        }
    }

    // J40 : la prise du sejour deplacee au curseur reste ou il l'a mise, et sa ligne de deplacement garde sa base et cette position.
    [Fact]
    public void SocketMovedBySliderStaysAndItsMoveRowHoldsIt()
    {
        using (Session session = new Session())
        {
            session.Login();
            session.Run("call MIVATIXManager.OpenMIVATIX \"electrique\"", "wait 1", "pick m_ObjNull/Prise_SEJO_01/Objet/Objet/Modele/Prise_0", "wait 0.5",
                "slide Canvas/m_LeftRightSliderElectrique 0.5", "call CanvasManager.UpdatePositionSliderXElectrique", "wait 0.5");
            FurnitureBehaviour socket = ObjectManager.instance.m_ObjectsInfo.Single(f => f.name == "Prise_SEJO_01");
            Assert.Equal(-1f, socket.transform.position.x, 2);

            session.Run("click Canvas/m_ValidatePositionButtonElectrique", "wait 1");
            JsonNode row = Rows(session, "elec").Single();
            Assert.Equal((int)TypeModification.Move, (int)row["modificationType"]);
            Assert.Equal(-1.5, (double)row["basePositionX"], 2);
            Assert.Equal(-1, (double)row["currentPositionX"], 2);
            Assert.Equal(-1f, socket.transform.position.x, 2);
        }
    }

    // J44 : les liens d'un interrupteur ajoute tiennent dans une seule ligne, qui part avec le dernier lien.
    [Fact]
    public void AddedSwitchLinksKeepOneRow()
    {
        using (Session session = new Session())
        {
            session.Login();
            AddObject(session, 2);
            string[] link = { "pick m_ObjNull/Plafonnier_SEJO_01/Objet/Objet/Modele/Plafonnier_0", "wait 0.5", "pick m_ObjNull/Prise_SEJO_01/Objet/Objet/Modele/Prise_0", "wait 0.5" };
            session.Run("pick \"m_ObjNull/Interrupteur simple/Objet/Objet/Modele/Interrupteur_0\"", "wait 0.5", "call CanvasManager.ToggleLinkMenuElectric true");
            session.Run(link);
            Assert.Equal("11/2/", (string)Rows(session, "elec").Single(r => (int)r["modificationType"] == (int)TypeModification.LinkLampe)["linkedObject"]);

            session.Run(link);
            Assert.DoesNotContain(Rows(session, "elec"), r => (int)r["modificationType"] == (int)TypeModification.LinkLampe);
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
}
