/*
 * Serializable holder of plain public fields for one user: settings, account details, sign-up day,
 * tournament entries, coupon codes and counts for several named items. It has no methods, so
 * whatever code saves or loads it reads and writes these fields directly.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CR_Data {

	// used to store and save information in local device rather than cloud
	public int DS_L1_Lock_SR;
	public int DS_L2_Lock_SR;
	public int DS_L3_Lock_SR;
	public int DS_L4_Lock_SR;
	public int DS_L5_Lock_SR;
	public int DS_L6_Lock_SR;
	public int DS_L7_Lock_SR;
	public int DS_L8_Lock_SR;

	/// <summary>
	/// Starts as an empty list, so a newly constructed instance never holds null here; the other
	/// list fields do the same.
	/// </summary>
	public List<int> dsLock_SR = new List<int>();	
	/// <summary>
	/// The 0.5 default applies only to a freshly constructed instance.
	/// </summary>
	public float MasterVolume_SR = 0.5f;

	public int   GoalId_SR;
	public int   teamShare_SR;
	public float ChaseCredits_SR;

	public string UserToken_SR;
	public string UniqueSocialID_SR;
	public string UserID_SR;
	public string UserName_SR;
	public string UserPass_SR;
	public string UserEmail_SR;
	public int SignUp_Year_SR;
	public int SignUp_DayOfYear_SR;

	public bool AreTipsActive_SR;
	public int qualityLevel_SR;
	public int GPE_SUB_LVL_SR;
	public string GPE_Spectator_Ticket_SR;
	public List<int> GPE_tID_SR = new List<int>();

	public List<int> GPE_subLvl_SR  = new List<int>();
	public List<string> CouponCodes_SR = new List<string>();
	public List<GPE_TourInfo> GPE_Tours_SR = new List<GPE_TourInfo>();

    public bool IsEnglish_SR;
	public bool IsNotificationOn_SR;
	public bool Has_Race_Licence_SR;

	public bool reward_gpTicket_SR;

	public int WEATHER;
	public int DOUBLE_TURN;
	public int EXTRA_FUEL;
	public int REMOVE_CURB;
	public int EXTRA_TURN;
	public int REPAIR_MOTOR;
	public int TURBO_BRAKE;
	public int TURBO_GEAR;
	public int TURBO_SPEED;
	

}
