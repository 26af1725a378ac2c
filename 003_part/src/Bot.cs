/*
 * Holds one bot's state in plain fields behind get/set properties, which store what they are given
 * without checks. It also keeps a count for each kind of GAF. AddGAFs adds amounts to those
 * counts, and GetGAF reads one count back by the enum's integer value. Before AddGAFs has run,
 * every count reads as 0.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Bot
{
    private string botName = "";
    private int gear = 1;
    private int fuel = 55;
    private int moveCount = 1;
    private float angle = 180;
    private int myID = 1;
    private int motorLevel;
    /// <summary>
    /// After the first AddGAFs call, this holds an entry for each of the nine kinds that method
    /// covers, even those passed 0.
    /// </summary>
    Dictionary<GAF, int> availableGAFs = new Dictionary<GAF, int>();
    private Color myColor;
    private float speed;

    public string Name { get => botName; set => botName = value; }
    public int Gear { get => gear; set => gear = value; }
    public int MotorLevel { get => motorLevel; set => motorLevel = value; }
    public int TotalMoves { get => moveCount; set => moveCount = value; }
    public int Fuel { get => fuel; set => fuel = value; }
    public float Direction { get => angle; set => angle = value; }
    public int ID { get => myID; set => myID = value; }
    public Color BotColor { get => myColor; set => myColor = value; }
    /// <summary>
    /// The integer is cast to GAF, so callers pass the enum's underlying value. A kind with no
    /// entry returns 0 instead of throwing, as the dictionary indexer would.
    /// </summary>
    public int GetGAF(int g)
    {
        if (availableGAFs.ContainsKey((GAF) g))
        {
            return availableGAFs[(GAF) g];
        }
        else
            return 0;
    }
    public float Speed { get => speed; set => speed = value; }

    /// <summary>
    /// Each argument adds to its kind's running count. Passing weather 2 and later weather 1 leaves
    /// WEATHER_GAF at 3, and a negative argument lowers the count.
    /// </summary>
    public void AddGAFs(int weather, int fuelunits, int turboGear, int turboSpeed, int turboBrake, int overSteering, int repairMotor, int removeCurbs, int extraTurn)
    {
        // The key check is needed because Add throws on an existing key and += throws on a missing
        // one. Each block below repeats this pattern.
        if (availableGAFs.ContainsKey(GAF.WEATHER_GAF))
        {
            availableGAFs [GAF.WEATHER_GAF] += weather;
        }
        else
        {
            availableGAFs.Add(GAF.WEATHER_GAF, weather);
        }

        if (availableGAFs.ContainsKey(GAF.EXTRA_FUEL))
        {
            availableGAFs [GAF.EXTRA_FUEL] += fuelunits;
        }
        else
        {
            availableGAFs.Add(GAF.EXTRA_FUEL, fuelunits);
        }

        if (availableGAFs.ContainsKey(GAF.TURBO_GEAR))
        {
            availableGAFs [GAF.TURBO_GEAR] += turboGear;
        }
        else
        {
            availableGAFs.Add(GAF.TURBO_GEAR, turboGear);
        }

        if (availableGAFs.ContainsKey(GAF.TURBO_SPEED))
        {
            availableGAFs [GAF.TURBO_SPEED] += turboSpeed;
        }
        else
        {
            availableGAFs.Add(GAF.TURBO_SPEED, turboSpeed);
        }

        if (availableGAFs.ContainsKey(GAF.TURBO_BRAKE))
        {
            availableGAFs [GAF.TURBO_BRAKE] += turboBrake;
        }
        else
        {
            availableGAFs.Add(GAF.TURBO_BRAKE, turboBrake);
        }

        if (availableGAFs.ContainsKey(GAF.OVER_STEERING))
        {
            availableGAFs [GAF.OVER_STEERING] += overSteering;
        }
        else
        {
            availableGAFs.Add(GAF.OVER_STEERING, overSteering);
        }

        if (availableGAFs.ContainsKey(GAF.REPAIR_MOTORBOX))
        {
            availableGAFs [GAF.REPAIR_MOTORBOX] += repairMotor;
        }
        else
        {
            availableGAFs.Add(GAF.REPAIR_MOTORBOX, repairMotor);
        }

        if (availableGAFs.ContainsKey(GAF.REMOVE_CURB))
        {
            availableGAFs [GAF.REMOVE_CURB] += removeCurbs;
        }
        else
        {
            availableGAFs.Add(GAF.REMOVE_CURB, removeCurbs);
        }

        if (availableGAFs.ContainsKey(GAF.EXTRA_TURN))
        {
            availableGAFs [GAF.EXTRA_TURN] += extraTurn;
        }
        else
        {
            availableGAFs.Add(GAF.EXTRA_TURN, extraTurn);
        }
    }
}
