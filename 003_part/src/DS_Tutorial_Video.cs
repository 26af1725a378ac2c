/*
 * Serializable record pairing a level number with a video's title, URL and path.
 */
using UnityEngine;

[System.Serializable]
public class DS_Tutorial_Video 
{
	public int level;
	public string videoTitle;
	public string videoURL;
	public string videoPath;
}
