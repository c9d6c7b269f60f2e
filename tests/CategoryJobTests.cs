using System.Linq;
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
}
