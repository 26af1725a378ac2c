/*
 * Serializable record of a tournament id, format id and qualification position.
 */
using UnityEngine;

[System.Serializable]
public class GPE_TourInfo{

	public int tournamentID;
	public int tFormateID;
	public int tQualificationPos;
}
