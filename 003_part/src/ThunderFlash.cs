/*
 * Switches the weather between rain, clouds and sun by fading the tagged sun light, swapping the
 * skybox, and starting or stopping the rain particles and sound; the scene starts sunny. Rain also
 * schedules one lightning burst: two seconds later a child light flickers at random while the
 * thunder sound plays, until the islightning flag is cleared.
 */
using UnityEngine;

public class ThunderFlash : MonoBehaviour
{
    public Material sunnySky;
    public Material cloudSky;
    public Material rainSky;
    public bool isGUI;
    private bool islightning;
    /// <summary>
    /// Sun intensity read once in Start; every weather target is computed from this value, so
    /// repeated switches do not compound.
    /// </summary>
    private float sunIntensity;
    public float thunderTimmer = 5.0f;
    [Range(0.1f, 1.0f)] public float frequency = 0.1f;
    public float maxIntensity = 2f;
    private Light light;
    private Light sun;
    private ParticleSystem rainVFX;
    private AudioSource rainSFX;
    private AudioSource thunderSFX;
    public bool isThunderSFX = true;
    // Start is called before the first frame update
    void Start()
    {
        // Expects at least two AudioSources on this object, the first for rain and the second for
        // thunder, plus a light and a particle system as its first two children.
        rainSFX = GetComponents<AudioSource>()[0];
        thunderSFX = GetComponents<AudioSource>()[1];
        light = transform.GetChild(0).GetComponent<Light>();
        rainVFX = transform.GetChild(1).GetComponent<ParticleSystem>();

        GameObject sunObj = GameObject.FindWithTag("sun");
        if (sunObj != null)
        {
            sun = sunObj.GetComponent<Light>();
        }

        if (sun!=null) 
        {
            sunIntensity = sun.intensity;
        }
        ChangeWeatherFX(3);
    }

    private void OnGUI()
    {
        if (isGUI) 
        {
            if (GUI.Button(new Rect(100, 100, 100, 50), "Rain"))
            {
                ChangeWeatherFX(1);
            }

            if (GUI.Button(new Rect(200, 100, 100, 50), "Clouds"))
            {
                ChangeWeatherFX(2);
            }

            if (GUI.Button(new Rect(300, 100, 100, 50), "Sunny"))
            {
                ChangeWeatherFX(3);
            }
        }
    }

    /// <summary>
    /// Fades the sun from its current intensity to targetInt over thunderTimmer seconds, then sets
    /// the target exactly. Example: fading from 1 to 0.5 over 5 seconds, it reads about 0.75 at 2.5
    /// seconds.
    /// </summary>
    private System.Collections.IEnumerator ChangeLightInt(float targetInt)
    {
        float currntInt = sun.intensity;
        float duration = thunderTimmer;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            sun.intensity = Mathf.Lerp(currntInt, targetInt, elapsed / duration);
            elapsed += Time.deltaTime;

            yield return null;
        }
        sun.intensity = targetInt;
    }

    public void ChangeWeatherFX(int weatherNo) 
    {
        switch (weatherNo)
        {
            case 1:
                StartThunder();

                if (sun != null)
                {
                    // Rain halves the baseline, clouds divide it by 1.6 and sun raises it by 0.2;
                    // with a baseline of 1 these give 0.5, 0.625 and 1.2.
                    StartCoroutine(ChangeLightInt(sunIntensity / 2));
                }

                RenderSettings.skybox = rainSky;
                break;
            case 2:
                StopThunder();

                if (sun != null)
                {
                    StartCoroutine(ChangeLightInt(sunIntensity / 1.6f));
                }

                RenderSettings.skybox = cloudSky;
                break;
            case 3:
                StopThunder();

                if (sun != null)
                {
                    StartCoroutine(ChangeLightInt(sunIntensity + 0.2f));
                }

                RenderSettings.skybox = sunnySky;
                break;
            default:
                break;
        }
    }

    private void StartThunder()
    {
        islightning = true;
        rainVFX.Play();
        rainSFX.Play();
        Invoke("StartLightning", 2.0f);
    }
    private void StopThunder()
    {
        islightning = false;
        rainVFX.Stop();
        rainSFX.Stop();
        if (isThunderSFX)
        {
            thunderSFX.Stop();
        }
        light.intensity = 0;
    }
    private void StartLightning()
    {
        StartCoroutine(Fliker());
        // StopLightning only clears the flag; the flicker chain then darkens the light and stops
        // the thunder sound itself.
        Invoke("StopLightning", thunderTimmer);
        if (isThunderSFX) 
        {
            thunderSFX.Play();
        }

    }
    private void StopLightning()
    {
        islightning = false;
    }

    private System.Collections.IEnumerator Fliker()
    {
        // Each step waits between 0.01 seconds and frequency, then picks a flash strength from 0
        // to maxIntensity.
        float randomTiming = Random.Range(0.01f, frequency);
        yield return new WaitForSeconds(randomTiming);
        light.intensity = Random.Range(0, maxIntensity);

        // Starts a fresh coroutine for each step instead of looping.
        if (islightning)
        {
            StartCoroutine(Fliker());
        }
        else 
        {
            light.intensity = 0;
            if (isThunderSFX)
            {
                thunderSFX.Stop();
            }
        }
    }
}
