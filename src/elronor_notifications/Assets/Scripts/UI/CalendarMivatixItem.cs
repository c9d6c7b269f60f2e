using System;
using TMPro;
using UnityEngine;

// Échéance d'une catégorie dans la liste du calendrier (m_CalendarScript d'un CalendarElement)
public class CalendarMivatixItem : MonoBehaviour
{
    public TextMeshProUGUI m_Date;

    public DateTime dateTime;           // date limite
    public DateTime startDateTime;      // ouverture de la catégorie
    public Calendar m_Calendar;

    public void SetDate(DateTime date)
    {
        m_Date.text = date.ToString("dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
    }

    // Bouton de la ligne : le calendrier va au mois de la date limite
    public void GoToMonth()
    {
        m_Calendar.GoToMonth(dateTime);
    }
}
