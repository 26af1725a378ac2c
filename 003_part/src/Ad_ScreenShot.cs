/*
 * Rotates a car about the vertical axis in 60-degree steps and saves a screenshot each time the
 * right arrow key is released. The step counter cycles through six positions, and Case_No and
 * CarAngle carry the state from one press to the next.
 */
using UnityEngine;

public class Ad_ScreenShot : MonoBehaviour
{
    public string Car_Name;
    public GameObject Car;
    /// <summary>
    /// Step counter from 0 to 5; any value outside that range matches the default case, so presses
    /// then do nothing.
    /// </summary>
    public int Case_No;
    /// <summary>
    /// Yaw in degrees applied on the next press. It is only ever increased, so after six presses
    /// from 0 it reads 360 and keeps growing on later laps; Euler accepts any angle, and the later
    /// file names stay distinct from the earlier ones.
    /// </summary>
    public float CarAngle;

    void Update()
    {
        if (Input.GetKeyUp(KeyCode.RightArrow))
        {
            switch (Case_No)
            {
                case 0:
                    Car.transform.rotation = Quaternion.Euler(0, CarAngle, 0); 
                    CarAngle += 60;
                    Case_No++;
                    ScreenCapture.CaptureScreenshot(Car_Name+ "_" + CarAngle.ToString()+".png");
                    break;

                case 1:
                    Car.transform.rotation = Quaternion.Euler(0, CarAngle, 0);
                    CarAngle += 60;
                    Case_No++;
                    ScreenCapture.CaptureScreenshot(Car_Name + "_" + CarAngle.ToString() + ".png");
                    break;

                case 2:
                    Car.transform.rotation = Quaternion.Euler(0, CarAngle, 0);
                    CarAngle += 60;
                    Case_No++;
                    ScreenCapture.CaptureScreenshot(Car_Name + "_" + CarAngle.ToString() + ".png");
                    break;

                case 3:
                    Car.transform.rotation = Quaternion.Euler(0, CarAngle, 0);
                    CarAngle += 60;
                    Case_No++;
                    ScreenCapture.CaptureScreenshot(Car_Name + "_" + CarAngle.ToString() + ".png");
                    break;

                case 4:
                    Car.transform.rotation = Quaternion.Euler(0, CarAngle, 0);
                    CarAngle += 60;
                    Case_No++;
                    ScreenCapture.CaptureScreenshot(Car_Name + "_" + CarAngle.ToString() + ".png");
                    break;

                case 5:
                    Car.transform.rotation = Quaternion.Euler(0, CarAngle, 0);
                    CarAngle += 60;
                    // Wraps the counter so the next press lands on case 0 again; CarAngle is not
                    // reset.
                    Case_No = 0;
                    ScreenCapture.CaptureScreenshot(Car_Name + "_" + CarAngle.ToString() + ".png");
                    break;

                default:
                    break;
            }
        }
    }
}
