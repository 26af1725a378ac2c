/*
 * Serializable record for one driving school video: id, level and title, plus URL, path, title and
 * description fields for each of two prefixes, en and dk.
 */
using UnityEngine;

[System.Serializable]
public class DrivingSchool_Video 
{
    public int id;
    public int level;
    public string title;

    public string en_url;
    public string en_vPath;
    public string en_vTitle;
    public string en_discription;

    public string dk_url;
    public string dk_vPath;
    public string dk_vTitle;
    public string dk_discription;

}
