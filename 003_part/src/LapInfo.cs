/*
 * Stores one lap's start and end times; LapTime is end minus start, so it only means something
 * once endTime has been set.
 */
using System;
using UnityEngine;

[System.Serializable]
public class LapInfo
{
    public int LapNum { get; set; }
    public float startTime;
    public float endTime;
    
    public float LapTime { get { return endTime - startTime; } }
    
    public LapInfo(float time)
    {
        this.startTime = time;
        this.endTime = 0;
    }
}
