using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using elronor;

// Calendrier des échéances MIVATIX : un mois, avec les dates limites des catégories ouvertes à l'appartement
// et la période de la catégorie choisie dans la liste (CalendarMivatixItem.GoToMonth).
public class Calendar : MonoBehaviour
{
    public GameObject m_ParentCalendar;     // grille des jours (une cellule par enfant)
    public GameObject m_PrefabDay;          // Image + child(0) TextMeshProUGUI
    public TextMeshProUGUI m_MonthDisplay;
    public TextMeshProUGUI m_YearDisplay;
    public Color m_WeekendColor = new Color(0.5f, 0.5f, 0.5f, 1f);
    public Color m_DeadlineColor = new Color(1f, 0.5f, 0.5f, 1f);
    public Color m_PeriodColor = new Color(98f / 255f, 160f / 255f, 173f / 255f, 0.5f);

    public int m_WantedYear = 2020;
    public int m_WantedMonth = 1;
    public List<DateTime> m_Deadlines = new List<DateTime>();

    private DateTime m_PeriodStart = DateTime.MaxValue;
    private DateTime m_PeriodEnd = DateTime.MinValue;

    private static readonly string[] m_MonthNames = { "Janvier", "Fevrier", "Mars", "Avril", "Mai", "Juin", "Juillet", "Aout", "Septembre", "Octobre", "Novembre", "Decembre" };

    // Relit les dates limites des MIVATIX de l'appartement et affiche le mois courant
    public void Init()
    {
        m_Deadlines.Clear();
        bool[] isEnable = MIVATIXManager.instance.MIVATIXEnable();
        for (int i = 0; i < isEnable.Length; i++)
        {
            MIVATIX mivatix = MIVATIXManager.instance.GetMIVATIXByType((TypeMIVATIX)i);
            if (isEnable[i] && mivatix != null && !string.IsNullOrEmpty(mivatix.dateLimit))
            {
                m_Deadlines.Add(Convert.ToDateTime(mivatix.dateLimit).Date);
            }
        }

        m_PeriodStart = DateTime.MaxValue;
        m_PeriodEnd = DateTime.MinValue;
        ShowMonth(DateTime.Now.Year, DateTime.Now.Month);
    }

    // Mois de la date limite d'une catégorie, sa période de modification en évidence
    public void GoToMonth(DateTime start, DateTime limit)
    {
        m_PeriodStart = start.Date;
        m_PeriodEnd = limit.Date;
        ShowMonth(limit.Year, limit.Month);
    }

    // Boutons mois précédent (-1) / suivant (+1)
    public void SwitchMonth(int value)
    {
        DateTime month = new DateTime(m_WantedYear, m_WantedMonth, 1).AddMonths(value);
        ShowMonth(month.Year, month.Month);
    }

    private void ShowMonth(int year, int month)
    {
        m_WantedYear = year;
        m_WantedMonth = month;
        m_MonthDisplay.text = m_MonthNames[month - 1];
        m_YearDisplay.text = year.ToString();

        Tools.DeleteChildren(m_ParentCalendar);

        // semaine du lundi au dimanche
        DateTime first = new DateTime(year, month, 1);
        for (int i = 0; i < ((int)first.DayOfWeek + 6) % 7; i++)
        {
            GameObject space = Instantiate(m_PrefabDay, m_ParentCalendar.transform);
            space.GetComponent<Image>().color = new Color(1, 1, 1, 0);
            space.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "";
        }

        for (DateTime day = first; day.Month == month; day = day.AddDays(1))
        {
            GameObject obj = Instantiate(m_PrefabDay, m_ParentCalendar.transform);
            TextMeshProUGUI dayText = obj.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
            dayText.text = day.Day.ToString();
            if (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday)
            {
                dayText.color = m_WeekendColor;
            }

            Image dayImage = obj.GetComponent<Image>();
            if (m_Deadlines.Contains(day))
            {
                dayImage.color = m_DeadlineColor;
            }
            else if (day >= m_PeriodStart && day <= m_PeriodEnd)
            {
                dayImage.color = m_PeriodColor;
            }
            else if (day != DateTime.Now.Date)
            {
                dayImage.color = new Color(1, 1, 1, 0);
            }
        }
    }
}
