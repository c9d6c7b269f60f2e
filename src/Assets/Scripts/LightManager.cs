/*
 * Drives the sun light from a 0..1 time slider and a season. Slider values map linearly to hours 8
 * to 22 through SetOnInterval. SlideTime reads the slider and passes the value to
 * ChangeOrientation for the sun's yaw and to ChangeIntensity, which sets the light intensities,
 * lowers the sun's pitch near dawn and dusk through ChangeHeightByHour, and dims the environment
 * sphere. The per-season tables are filled in Start, and every season lookup needs them, so
 * ChangeSeason and ChangeIntensity only work after Start.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;

public class LightManager : MonoBehaviour
{
    // Singleton instance.
    public static LightManager instance = null;

    public Slider m_TimeSlider;

    public LoadFile m_RefAppartement;

    public Light m_Sunlight;
    public Light m_HeadLight;
    public List<Light> m_PointLights = new List<Light>();

    /// <summary>
    /// Used as a key into the three season dictionaries, so it must be one of the four keys added
    /// in Start, or the lookups throw.
    /// </summary>
    string m_CurrentSeason = "summer";

    public List<SeasonBehaviour> m_CheckSeason = new List<SeasonBehaviour>();

    /// <summary>
    /// Sun pitch in degrees at full daylight for each season.
    /// </summary>
    [SerializeField]
    public Dictionary<string, float> m_HorizonHeightSeason = new Dictionary<string, float>();

    /// <summary>
    /// Hour at which daylight begins for each season; m_StartNight holds the hour at which it ends.
    /// </summary>
    [SerializeField]
    public Dictionary<string, float> m_StartDay = new Dictionary<string, float>();

    [SerializeField]
    public Dictionary<string, float> m_StartNight = new Dictionary<string, float>();

    /// <summary>
    /// Sun yaw at the middle of the slider (value 0.5).
    /// </summary>
    private float m_BaseOrientation;

    private float m_PastValue;

    /// <summary>
    /// Only the first LightManager to wake becomes the instance; any later one leaves it unchanged.
    /// </summary>
    void Awake()
    {
        // If there is not already an instance of LightManager, set it to this.
        if (instance == null)
        {
            instance = this;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        m_HorizonHeightSeason.Add("spring", 50f);
        m_HorizonHeightSeason.Add("summer", 70f);
        m_HorizonHeightSeason.Add("autumn", 50f);
        m_HorizonHeightSeason.Add("winter", 35f);

        m_StartDay.Add("spring", 7f);
        m_StartDay.Add("summer", 6f);
        m_StartDay.Add("autumn", 7f);
        m_StartDay.Add("winter", 8f);

        m_StartNight.Add("spring", 19f);
        m_StartNight.Add("summer", 21f);
        m_StartNight.Add("autumn", 19f);
        m_StartNight.Add("winter", 18f);

        // Applies summer and the current slider value through SlideTime, then sets the slider to
        // 16h, which is (16-8)/(22-8) ≈ 0.571.
        ChangeSeason(m_CurrentSeason);
        ChangeHour(16f);
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void ApplyStartRotation(float lightOrientation)
    {
        ResetLight();
        // For example, an orientation of 180 gives a base yaw of 90, and the slider then sweeps
        // the yaw from 0 to 180.
        m_BaseOrientation = lightOrientation - 90;

        this.m_Sunlight.transform.localEulerAngles = new Vector3(this.m_Sunlight.transform.localEulerAngles.x, m_BaseOrientation, this.m_Sunlight.transform.localEulerAngles.z);
    }

    public void ChangeSeason(string key)
    {
        for (int i = 0; i < m_CheckSeason.Count; i++)
        {
            if (m_CheckSeason[i].key == key)
            {
                m_CheckSeason[i].m_Check.sprite = CanvasManager.instance.m_Checked;
            } else
            {
                m_CheckSeason[i].m_Check.sprite = CanvasManager.instance.m_Unchecked;

            }
        }
        m_CurrentSeason = key;
        this.m_Sunlight.transform.localEulerAngles = new Vector3(m_HorizonHeightSeason[m_CurrentSeason],
            this.m_Sunlight.transform.localEulerAngles.y, this.m_Sunlight.transform.localEulerAngles.z);
        SlideTime();
    }

    public void ChangeHour(float hour)
    {
        m_TimeSlider.value = SetOnInterval(8f, 22f, hour);
        this.m_PastValue = SetOnInterval(8f, 22f, hour);
    }

    /// <summary>
    /// Demande d'application de heure à la lumière
    /// </summary>
    public void SlideTime()
    {
        float value = m_TimeSlider.value;
        ChangeOrientation(value);
        ChangeIntensity(value);
        m_PastValue = value;
    }

    /// <summary>
    /// Application de heure à la lumière
    /// </summary>
    /// <param name="value"></param>
    public void ChangeOrientation(float value)
    {
        // Maps 0..1 to -1..1: a value of 0 gives the base yaw minus 90, 0.5 gives the base yaw and
        // 1 gives the base yaw plus 90.
        float lerpValue = ((value - 0.5f) * 2);
        this.m_Sunlight.transform.localEulerAngles = new Vector3(this.m_Sunlight.transform.localEulerAngles.x, (m_BaseOrientation + 90 * lerpValue), this.m_Sunlight.transform.localEulerAngles.z);
    }

    /// <summary>
    /// Changement d'intensité de la lumière selon l'heure
    /// </summary>
    /// <param name="value"></param>
    public void ChangeIntensity(float value)
    {
        float intensity = 1f;
        float intensityPoint;
        // Intensity ramps from 0 at StartDay to 1 two hours later, and from 1 two hours before
        // StartNight down to 0 at StartNight. In winter, StartDay 8 gives min 0 and max 2/14 ≈
        // 0.143, so 9h (value ≈ 0.071) gives 0.5. In summer the sun is already at full intensity
        // at 8h, because StartDay 6 maps below 0.
        if(value < SetOnInterval(8, 22, m_StartDay[m_CurrentSeason] + 2))
        {
            float max = SetOnInterval(8, 22, m_StartDay[m_CurrentSeason] + 2);
            float min = SetOnInterval(8, 22, m_StartDay[m_CurrentSeason]);
            intensity = SetOnInterval(min, max, value);
        } else if(value > SetOnInterval(8, 22, m_StartNight[m_CurrentSeason] - 2))
        {
            float max = SetOnInterval(8, 22, m_StartNight[m_CurrentSeason] - 2);
            float min = SetOnInterval(8, 22, m_StartNight[m_CurrentSeason]);
            // In summer, StartNight 21 maps to 13/14 ≈ 0.929 and 19h maps to 11/14 ≈ 0.786, so 20h
            // (value 12/14) gives 1 - 0.5 = 0.5.
            intensity = 1f - SetOnInterval(max, min, value);
        }
        intensity = Mathf.Clamp(intensity, 0f, 1f);

        // The head light follows the sun's intensity but is capped at 0.9.
        intensityPoint = Mathf.Clamp(intensity, 0, 0.9f);
        ChangeHeightByHour(value);

        this.m_Sunlight.intensity = intensity;
        this.m_HeadLight.intensity = intensityPoint;

        // The floor applies only to the environment sphere, so its _Intensity stays at least 0.1
        // even when the sun is at 0.
        intensity = Mathf.Clamp(intensity, 0.1f, 1f);
        MaterialManager.instance.m_EnvSphere.GetComponent<MeshRenderer>().material.SetFloat("_Intensity", intensity);
    }

    /// <summary>
    /// Modifie la Hauteur du soleil selon l'heure et la saison en cours
    /// 20 degré max d'écart
    /// </summary>
    public void ChangeHeightByHour(float value)
    {
        float lerp = 1f;
        // Same ramp shape as ChangeIntensity, but over four hours: the pitch drops by up to 20
        // degrees from the season's horizon height. In winter at 8h, lerp is 0, so the pitch is 35
        // - 20 = 15.
        if (value < SetOnInterval(8, 22, m_StartDay[m_CurrentSeason] + 4))
        {
            float max = SetOnInterval(8, 22, m_StartDay[m_CurrentSeason] + 4);
            float min = SetOnInterval(8, 22, m_StartDay[m_CurrentSeason]);
            lerp = SetOnInterval(min, max, value);
        }
        else if (value > SetOnInterval(8, 22, m_StartNight[m_CurrentSeason] - 4))
        {
            float max = SetOnInterval(8, 22, m_StartNight[m_CurrentSeason] - 4);
            float min = SetOnInterval(8, 22, m_StartNight[m_CurrentSeason]);
            lerp = 1f - SetOnInterval(max, min, value);
        }
        lerp = Mathf.Clamp(lerp, 0f, 1f);
        this.m_Sunlight.transform.localEulerAngles = new Vector3(
            m_HorizonHeightSeason[m_CurrentSeason] - (1f - lerp) * 20f , 
            this.m_Sunlight.transform.localEulerAngles.y, this.m_Sunlight.transform.localEulerAngles.z);
    }

    public void ResetLight()
    {
    }

    /// <summary>
    /// Normalize value entre min et max
    /// </summary>
    /// <param name="min"></param>
    /// <param name="max"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public float SetOnInterval(float min, float max, float value)
    {
        // The result is not clamped, so values outside min..max give results below 0 or above 1,
        // and callers clamp where needed. Equal min and max divide by zero. For example, hour 16
        // on 8..22 gives 8/14 ≈ 0.571.
        return (value - min) / (max - min);
    }
}
