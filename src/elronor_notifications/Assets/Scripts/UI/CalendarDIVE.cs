/*
 * Builds an in-memory calendar of days from YearStart onward, grouped into YearDIVE and MonthDIVE
 * lists, and draws one month at a time as prefab cells under m_ParentCalendar. Start fills the
 * store, then renders the month given by m_WantedYear and m_WantedMonth. Keypad plus and minus
 * step the month through SwitchMonth, which clears earlier cells and rebuilds the grid with Monday
 * as the first column. GetDay and GetAllDay read from the store, so they depend on Start having
 * run.
 */
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using UnityEngine;
using TMPro;

public class CalendarDIVE : MonoBehaviour
{
    public GameObject m_ParentCalendar;
    public GameObject m_PrefabDay;
    public TextMeshProUGUI m_MonthDisplay;
    public TextMeshProUGUI m_YearDisplay;
    public Color m_WeekendColor;
    public int YearStart = 2000;
    public int YearEnd = 2100;
    /// <summary>
    /// Every date from 1 January of YearStart to 31 December of YearEnd, in order. Start
    /// distributes these dates into m_AllYear.
    /// </summary>
    public List<DateTime> allDate = new List<DateTime>();
    public int m_WantedYear = 2020;
    public int m_WantedMonth = 3;

    /// <summary>
    /// One entry per year from YearStart up to but not including YearEnd, so entry k is year
    /// YearStart + k. GetDay and GetAllDay index it that way.
    /// </summary>
    List<YearDIVE> m_AllYear = new List<YearDIVE>();

    void Start()
    {
        for (int i = YearStart; i < YearEnd; i++)
        {
            m_AllYear.Add(new YearDIVE(i));
        }
        for (DateTime date = new DateTime(YearStart, 1, 1); date <= new DateTime(YearEnd, 12, 31); date = date.AddDays(1))
        {
            allDate.Add(date);
        }

        // Each date goes to the first year with the same number. Dates in YearEnd itself match no
        // entry and are not stored.
        for(int i = 0; i < allDate.Count; i++)
        {
            for(int j = 0; j < m_AllYear.Count; j++)
            {
                if(allDate[i].Year == m_AllYear[j].m_YearNumber)
                {
                    m_AllYear[j].AddDay(allDate[i]);
                    break;
                }
            }
        }

        // Passing 0 renders the starting month without moving it.
        SwitchMonth(0);
    }

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.KeypadPlus))
        {
            SwitchMonth(1);
        }

        if (Input.GetKeyDown(KeyCode.KeypadMinus))
        {
            SwitchMonth(-1);
        }
    }

    public void SwitchMonth(int value)
    {
        // Steps with year wrap: month 1 with -1 gives 0, which becomes December of the year
        // before. Month 12 with +1 gives 13, which becomes January of the next year.
        int wM = m_WantedMonth + value;
        int wY = m_WantedYear;
        if(wM <= 0)
        {
            wM = 12;
            wY--;
        }
        if (wM >= 13)
        {
            wM = 1;
            wY++;
        }

        // A step that would leave the stored years is dropped, so the current month stays and is
        // redrawn.
        if(wY >= YearStart && wY < YearEnd)
        {
            m_WantedMonth = wM;
            m_WantedYear = wY;
        }

        if (m_WantedYear >= YearStart && m_WantedYear < YearEnd)
        {
            ClearCalendar();
            SetMonthDisplay(m_WantedMonth);
            m_YearDisplay.text = m_WantedYear.ToString();
            List<DateTime> allDayMonth = GetAllDay(m_WantedYear, m_WantedMonth);
            int nbrOfSpaceBeforeFirstDay = 0;
            // Counts empty cells before day 1 so that columns start on Monday. A month beginning
            // on Sunday gets 6 blanks, and one beginning on Wednesday gets 2.
            switch(allDayMonth[0].DayOfWeek)
            {
                case DayOfWeek.Friday:
                    nbrOfSpaceBeforeFirstDay = 4;
                    break;
                case DayOfWeek.Monday:
                    nbrOfSpaceBeforeFirstDay = 0;
                    break;
                case DayOfWeek.Saturday:
                    nbrOfSpaceBeforeFirstDay = 5;
                    break;
                case DayOfWeek.Sunday:
                    nbrOfSpaceBeforeFirstDay = 6;
                    break;
                case DayOfWeek.Thursday:
                    nbrOfSpaceBeforeFirstDay = 3;
                    break;
                case DayOfWeek.Tuesday:
                    nbrOfSpaceBeforeFirstDay = 1;
                    break;
                case DayOfWeek.Wednesday:
                    nbrOfSpaceBeforeFirstDay = 2;
                    break;
                default:
                    break;
            }

            for(int i = 0; i < nbrOfSpaceBeforeFirstDay; i++)
            {
                GameObject obj = Instantiate(m_PrefabDay, m_ParentCalendar.transform);
                // Blank cells are made fully transparent so they only take up grid space.
                obj.GetComponent<Image>().color = new Color(1, 1, 1, 0);
            }

            for(int i = 0; i < allDayMonth.Count; i++)
            {
                GameObject obj = Instantiate(m_PrefabDay, m_ParentCalendar.transform);
                // Only the cell for today's date keeps the prefab's image color; every other day's
                // background is hidden.
                if((allDayMonth[i].Date) != (System.DateTime.Now.Date))
                {
                    obj.GetComponent<Image>().color = new Color(1, 1, 1, 0);
                }
                // The prefab's first child is expected to hold the day number text.
                obj.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = allDayMonth[i].Day.ToString();
                if(allDayMonth[i].DayOfWeek == DayOfWeek.Saturday || allDayMonth[i].DayOfWeek == DayOfWeek.Sunday)
                {
                    obj.transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = m_WeekendColor;
                }
            }
        }
    }

    private void ClearCalendar()
    {
        // Starts at index 7, leaving the first seven children in place. Destroy takes effect at
        // the end of the frame, so childCount does not shrink during the loop.
        for(int i = 7; i < m_ParentCalendar.transform.childCount; i++)
        {
            Destroy(m_ParentCalendar.transform.GetChild(i).gameObject);
        }
    }
    
    public DateTime GetDay(int year, int month, int day)
    {
        // Years below YearStart or above YearEnd return the current time instead of a stored day.
        if ((year - YearStart) >= 0)
        {
            if ((year - YearEnd) <= 0)
            {
                return m_AllYear[year - YearStart].GetDay(year, month, day);
            }
        }
        return DateTime.Now;
    }

    public List<DateTime> GetAllDay(int year = -1, int month = -1)
    {
        // A year of -1 gathers days from every stored year. Month is passed through, so a positive
        // month with year -1 yields that month from each year. A year out of range returns null.
        if(((year - YearStart) >= 0) || (year == -1))
        {
            if(((year - YearEnd) <= 0) || (year == -1))
            {
                if (year != -1)
                {
                    // With a positive month this is the stored list itself, so callers share it
                    // with the store.
                    return m_AllYear[year - YearStart].GetAllDay(year, month);
                }
                else
                {
                    List<DateTime> lstAllDay = new List<DateTime>();
                    for(int i = 0; i < m_AllYear.Count; i++)
                    {
                        List<DateTime> lstYear = m_AllYear[i].GetAllDay(year, month);
                        for(int j = 0; j < lstYear.Count; j ++)
                        {
                            lstAllDay.Add(lstYear[j]);
                        }
                    }
                    return lstAllDay;
                }
            }
        }
        return null;
    }

    public void SetMonthDisplay(int value)
    {
        // Maps 1 to 12 to French month names; any other value clears the label.
        switch(value)
        {
            case 1:
                m_MonthDisplay.text = "Janvier";
                break;
            case 2:
                m_MonthDisplay.text = "Fevrier";
                break;
            case 3:
                m_MonthDisplay.text = "Mars";
                break;
            case 4:
                m_MonthDisplay.text = "Avril";
                break;
            case 5:
                m_MonthDisplay.text = "Mai";
                break;
            case 6:
                m_MonthDisplay.text = "Juin";
                break;
            case 7:
                m_MonthDisplay.text = "Juillet";
                break;
            case 8:
                m_MonthDisplay.text = "Aout";
                break;
            case 9:
                m_MonthDisplay.text = "Septembre";
                break;
            case 10:
                m_MonthDisplay.text = "Octobre";
                break;
            case 11:
                m_MonthDisplay.text = "Novembre";
                break;
            case 12:
                m_MonthDisplay.text = "Decembre";
                break;
            default:
                m_MonthDisplay.text = "";
                break;
        }
    }
}

/// <summary>
/// Holds twelve MonthDIVE lists for one year, with index 0 for January.
/// </summary>
public class YearDIVE
{
    public int m_YearNumber = 2000;
    public List<MonthDIVE> allMonth = new List<MonthDIVE>();
    public YearDIVE(int yearNumber)
    {
        m_YearNumber = yearNumber;
        for (int i = 0; i < 12; i++)
        {
            allMonth.Add(new MonthDIVE());
        }
    }

    public void AddDay(DateTime date)
    {
        for (int i = 0; i < allMonth.Count; i++)
        {
            // Routes the date to the month at index Month - 1.
            if (i == (date.Month - 1))
            {
                allMonth[i].AddDay(date);
            }
        }
    }

    public DateTime GetDay(int year, int month, int day)
    {
        return allMonth[month - 1].GetDay(year, month, day);
    }

    public List<DateTime> GetAllDay(int year = -1, int month = -1)
    {
        // A month of 0 or less concatenates all twelve months, in calendar order, into a new list.
        if (month > 0)
        {
            return allMonth[month - 1].GetAllDay();
        }
        else
        {
            List<DateTime> daysFind = new List<DateTime>();
            for (int i = 0; i < allMonth.Count; i++)
            {
                List<DateTime> days = allMonth[i].GetAllDay(year, month);
                for (int j = 0; j < days.Count; j++)
                {
                    daysFind.Add(days[j]);
                }
            }
            return daysFind;
        }
    }
}

/// <summary>
/// Days of one month, in the order they were added.
/// </summary>
public class MonthDIVE
{
    public List<DateTime> allDay = new List<DateTime>();

    public void AddDay(DateTime date)
    {
        allDay.Add(date);
    }

    public DateTime GetDay(int year, int month, int day)
    {
        // Assumes day n sits at index n - 1. This holds because Start adds each month's days in
        // order from day 1. Year and month are ignored.
        return allDay[day - 1];
    }

    public List<DateTime> GetAllDay(int year = -1, int month = -1)
    {
        // Returns the stored list itself, not a copy; the parameters are unused.
        return allDay;
    }
}
