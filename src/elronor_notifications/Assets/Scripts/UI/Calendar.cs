using System;

// Calendrier des échéances MIVATIX de la visite : le calendrier du mois (CalendarDIVE), ouvert sur le mois voulu.
public class Calendar : CalendarDIVE
{
    // Mois courant à l'ouverture de l'appartement
    public void Init()
    {
        GoToMonth(DateTime.Now);
    }

    // Mois de la date limite d'une ligne du calendrier (CalendarMivatixItem.GoToMonth)
    public void GoToMonth(DateTime date)
    {
        m_WantedYear = date.Year;
        m_WantedMonth = date.Month;
        // avant Start, la grille n'est pas encore construite : Start affichera ce mois
        if (allDate.Count > 0)
        {
            SwitchMonth(0);
        }
    }
}
