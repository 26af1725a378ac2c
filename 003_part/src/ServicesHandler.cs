/*
 * Wraps each endpoint of the game's web API in a small method that names a path and a list of form
 * fields. Post turns the fields into a form that always starts with the current session token,
 * then starts the Send coroutine. Send counts outstanding requests to keep inProgress true until
 * the last one returns, then routes the reply to one of two callbacks. SignIn parses the reply to
 * an authenticate or register call, copies the account into InfoControl, saves it, and then
 * reloads the menu or notifies the race controller. Every call reads InfoControl when it is made,
 * so the Communication singleton must exist first.
 */
using System;
using System.Collections;
using System.Globalization;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using static Communication;

/// <summary>
/// The game's web API, a component on the Communication object. Every call posts a form (the
/// session token plus the call's arguments) to one path under the API base and hands the reply
/// text to ok on HTTP success, or the error body (else the error) to fail.
/// </summary>
public class ServicesHandler : MonoBehaviour
{
    /// <summary>
    /// Gets the reply body on success; on failure it gets the body, or the transport error text
    /// when the body is empty.
    /// </summary>
    public delegate void ResponseFunction(string response);
    /// <summary>
    /// Same shape as ResponseFunction but a separate type; GetMyTrack wraps it in lambdas because
    /// the two delegate types don't convert into each other.
    /// </summary>
    public delegate void TrackStatus(string response);

    /// <summary>
    /// Each path below begins with a slash and is appended directly to this base.
    /// </summary>
    private const string apiURL = "https://api.racegame.example";

    /// <summary>
    /// True while any request is out; LoadingScreenManager holds scene changes until then.
    /// </summary>
    public bool inProgress;
    /// <summary>
    /// The stats last sent by sync, which the end-of-race panels show.
    /// </summary>
    public GameStats prevStats = new GameStats();
    /// <summary>
    /// Counts requests started but not yet finished; inProgress is derived from it. Example: with
    /// two requests out, the first reply leaves pending at 1 and inProgress true.
    /// </summary>
    private int pending;

    public override string ToString()
    {
        return apiURL;
    }

    /// <summary>
    /// fields alternates names and values: ("level", 3, "event_id", 0) adds level=3 and event_id=0.
    /// Values go through Convert.ToString with the invariant culture, so numbers never get a comma
    /// as the decimal mark, and a null value becomes an empty string.
    /// </summary>
    private void Post(string path, ResponseFunction ok, ResponseFunction fail, params object[] fields)
    {
        WWWForm form = new WWWForm();
        // The token is read when the call is made, so a call made right after SignIn already sends
        // the new token.
        form.AddField("token", InfoControl.UserToken);
        for (int i = 0; i < fields.Length; i += 2)
        {
            form.AddField((string)fields[i], Convert.ToString(fields[i + 1], CultureInfo.InvariantCulture));
        }
        // The coroutine belongs to this component, which sits on the persistent Communication
        // object, so requests keep running across scene loads.
        StartCoroutine(Send(path, form, ok, fail));
    }

    private IEnumerator Send(string path, WWWForm form, ResponseFunction ok, ResponseFunction fail)
    {
        // StartCoroutine runs this part immediately, so inProgress is already true when Post
        // returns.
        pending++;
        inProgress = true;
        UnityWebRequest uwr = UnityWebRequest.Post(apiURL + path, form);
        yield return uwr.SendWebRequest();
        pending--;
        inProgress = pending > 0;

        // The body is read for failures too, so a server error reply reaches fail instead of only
        // the transport error.
        string text = uwr.downloadHandler.text;
        if (uwr.result == UnityWebRequest.Result.Success)
        {
            // Several calls pass null callbacks; in that case a failure is only logged.
            ok?.Invoke(text);
        }
        else
        {
            Debug.Log(path + " failed: " + uwr.error + " " + text);
            fail?.Invoke(string.IsNullOrEmpty(text) ? uwr.error : text);
        }
    }

    private void SignIn(string response, string password)
    {
        JSONNode parsed = JSON.Parse(response);
        // Any status other than "success" shows the server's message and leaves InfoControl
        // unchanged.
        if (parsed["status"].Value != "success")
        {
            LoginMessage(parsed["message"].Value);
            return;
        }
        InfoControl.IsSignedIn = true;
        InfoControl.UserID = parsed["user_id"].Value;
        InfoControl.UserToken = parsed["token"].Value;
        InfoControl.UserName = parsed["username"].Value;
        InfoControl.UserEmail = parsed["email"].Value;
        // The password the user typed is kept and saved with the account, because the server reply
        // doesn't include it.
        InfoControl.UserPass = password;
        InfoControl.Save();

        // On scene 0 the scene is reloaded so the menu is rebuilt in its signed-in state.
        // Elsewhere ShowWinner(true) is called only when a DS_16_GameController exists.
        if (InfoControl.sceneIndex == 0)
        {
            SceneManager.LoadScene(0);
        }
        else if (DS_16_GameController.ins != null)
        {
            DS_16_GameController.ins.ShowWinner(true);
        }
    }

    private void LoginMessage(string message)
    {
        // Outside scene 0, nothing is shown unless a DS_16_GameController exists.
        if (InfoControl.sceneIndex == 0)
        {
            MainMenu_Controller.ins.Login_Message_Panel_UI(message, true);
        }
        else if (DS_16_GameController.ins != null)
        {
            DS_16_GameController.ins.Login_Message_Panel_UI(message, true);
        }
    }

    // Account, profile, menu

    public void Authenticate(string email, string userName, string password, string mode)
    {
        // Because LoginMessage is the fail handler, network errors appear in the same login
        // message panel; the lambda keeps the password for SignIn.
        Post("/authenticate", response => SignIn(response, password), LoginMessage, "email", email, "username", userName, "password", password, "mode", mode);
    }

    public void Register(string userName, string email, string password, string countryCode, string zip, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/register", response =>
        {
            // The caller's ok runs first with the raw reply, even when SignIn then finds that the
            // status is not success.
            ok?.Invoke(response);
            SignIn(response, password);
        }, fail, "username", userName, "email", email, "password", password, "country_code", countryCode, "zip", zip);
    }

    public void Forget_Password_Service(string email, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/forget_password", ok, fail, "email", email);
    }

    public void DeleteAccountCall(ResponseFunction ok, ResponseFunction fail)
    {
        // Sends only the token, which is what identifies the account.
        Post("/delete_account", ok, fail);
    }

    public void UpdateEmailAddressCall(string userID, string email, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/update_email", ok, fail, "user_id", userID, "email", email);
    }

    public void UpdateUsernameCall(string userID, string userName, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/update_username", ok, fail, "user_id", userID, "username", userName);
    }

    public void InviteFriend(string name, string email, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/invite_friend", ok, fail, "name", name, "email", email);
    }

    public void Check_Game_Version(ResponseFunction ok, ResponseFunction fail)
    {
        Post("/game_version", ok, fail);
    }

    public void GetPlayerInfo(ResponseFunction ok, ResponseFunction fail)
    {
        Post("/player_info", ok, fail);
    }

    public void GetDSLvlLock(ResponseFunction ok, ResponseFunction fail)
    {
        Post("/ds_level_locks", ok, fail);
    }

    public void GetHallOfFame(int level, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/hall_of_fame", ok, fail, "level", level);
    }

    public void HallOfFame_DailyReward_Call(int level, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/hall_of_fame_daily_reward", ok, fail, "level", level);
    }

    public void MostUsedStratparts(ResponseFunction ok, ResponseFunction fail)
    {
        Post("/most_used_stratparts", ok, fail);
    }

    public void GetTransactions(int page, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/transactions", ok, fail, "page", page);
    }

    public void MainMenu_Videos(ResponseFunction ok, ResponseFunction fail)
    {
        Post("/main_menu_videos", ok, fail);
    }

    public void DrivingSchoolVideos_Call(int level, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/driving_school_videos", ok, fail, "level", level);
    }

    public void UpcomingEvents(ResponseFunction ok, ResponseFunction fail)
    {
        Post("/upcoming_events", ok, fail);
    }

    // Licences, shop, strat parts, GP tickets

    public void CheckLicense(ResponseFunction ok, ResponseFunction fail)
    {
        Post("/check_license", ok, fail);
    }

    public void Check_GP_License(ResponseFunction ok, ResponseFunction fail)
    {
        Post("/check_gp_license", ok, fail);
    }

    public void PurchaseLicense(bool withChaseCredits, ResponseFunction ok, ResponseFunction fail)
    {
        // Sent as 1 or 0 because converting a bool would give "True" or "False".
        Post("/purchase_license", ok, fail, "with_chase_credits", withChaseCredits ? 1 : 0);
    }

    public void Purchase_GP_License(bool withChaseCredits, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/purchase_gp_license", ok, fail, "with_chase_credits", withChaseCredits ? 1 : 0);
    }

    public void GetMyStratParts(ResponseFunction ok)
    {
        // With no fail callback, an error is only logged by Send; the same applies to the next two
        // calls.
        Post("/my_stratparts", ok, null);
    }

    public void AddStratPartOnServer(string pieceName, ResponseFunction ok)
    {
        Post("/add_stratpart", ok, null, "piece", pieceName);
    }

    public void GetStratPartPrice(string pieceName, ResponseFunction ok)
    {
        Post("/stratpart_price", ok, null, "piece", pieceName);
    }

    public void RecordTransaction(string title, int income, int consume, int flag, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/record_transaction", ok, fail, "title", title, "income", income, "consume", consume, "flag", flag);
    }

    public void Shop_AllStratparts(int op, string code, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/shop_all_stratparts", ok, fail, "op", op, "code", code);
    }

    public void Shop_ChaseCredits(int op, string code, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/shop_chase_credits", ok, fail, "op", op, "code", code);
    }

    public void Shop_TeamShare(int op, string code, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/shop_team_share", ok, fail, "op", op, "code", code);
    }

    public void TeamShare_Purchase(int type, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/team_share_purchase", ok, fail, "type", type);
    }

    public void GPEvent_Buy_DiscountCoupon_Call(int discNo, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/gpe_discount_coupon", ok, fail, "disc_no", discNo);
    }

    public void GPE_GetTickets_Call(ResponseFunction ok, ResponseFunction fail)
    {
        Post("/gpe_tickets", ok, fail);
    }

    public void AfterPayment_Buy_GPET(float price, string roomId, ResponseFunction ok, ResponseFunction fail)
    {
        // Formatting with "0.##" before Post gives at most two decimals: 12.5 becomes "12.5", 3
        // becomes "3" and 2.456 becomes "2.46".
        Post("/gpe_buy_ticket", ok, fail, "price", price.ToString("0.##", CultureInfo.InvariantCulture), "room_id", roomId);
    }

    public void LoadMyOrders(ResponseFunction ok, ResponseFunction fail)
    {
        Post("/my_orders", ok, fail);
    }

    public void PlaceGogiftOrder(int usdAmount, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/gogift_order", ok, fail, "usd_amount", usdAmount);
    }

    // GP event, tickets, rooms, spectators

    public void GPE_Tournament_Call(ResponseFunction ok, ResponseFunction fail)
    {
        Post("/gpe_tournaments", ok, fail);
    }

    public void GPE_Room_Call(int tournamentId, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/gpe_rooms", ok, fail, "tournament_id", tournamentId);
    }

    public void GPE_NextRoomTime_Call(int tournamentId, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/gpe_next_room_time", ok, fail, "tournament_id", tournamentId);
    }

    public void GPE_Race_Complete_Call(ResponseFunction ok, ResponseFunction fail)
    {
        // All three values come from InfoControl at call time, so they must already hold the
        // finished heat.
        Post("/gpe_race_complete", ok, fail, "tournament_id", InfoControl.GPE_TournamentID, "room_id", InfoControl.GPE_RoomID, "position", InfoControl.GPE_lastHeatPos);
    }

    public void GPE_CouponWinner_Call(int position, int tournamentId, int roomId, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/gpe_coupon_winner", ok, fail, "position", position, "tournament_id", tournamentId, "room_id", roomId);
    }

    public void GPE_Change_Room_Status_Call(int gpeRoomId, int status, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/gpe_room_status", ok, fail, "room_id", gpeRoomId, "status", status);
    }

    public void GPE_SpectatorTicket_Call(int buyStatus, int tournamentId, int roomId, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/gpe_spectator_ticket", ok, fail, "buy", buyStatus, "tournament_id", tournamentId, "room_id", roomId);
    }

    public void SpectaotorUpdate_Call(string userToken, string roomName, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/spectator_update", ok, fail, "user_token", userToken, "room_name", roomName);
    }

    public void BuyTicket(int eventId, int subLevel, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/buy_ticket", ok, fail, "event_id", eventId, "sub_level", subLevel);
    }

    /// <summary>
    /// Same path as the overload above, but it sends type instead of event_id and sub_level.
    /// </summary>
    public void BuyTicket(int type, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/buy_ticket", ok, fail, "type", type);
    }

    public void ReBuyTicket(int eventId, int heat, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/rebuy_ticket", ok, fail, "event_id", eventId, "heat", heat);
    }

    public void LoadAvailableTickets(ResponseFunction ok, ResponseFunction fail, int eventId = 0)
    {
        // event_id is always sent, even when it keeps its default of 0.
        Post("/available_tickets", ok, fail, "event_id", eventId);
    }

    public void GetSubLevel(ResponseFunction ok, ResponseFunction fail)
    {
        // Same as passing event id 0.
        GetSubLevel(0, ok, fail);
    }

    public void GetSubLevel(int eventId, ResponseFunction ok, ResponseFunction fail)
    {
        // The server's level is one more than DS_LVL: DS_LVL 0 is sent as level 1.
        Post("/sub_level", ok, fail, "level", InfoControl.DS_LVL + 1, "event_id", eventId);
    }

    public void LoadGameHistory(int level, int subLevel, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/game_history", ok, fail, "level", level, "sub_level", subLevel);
    }

    // Tracks, multiplayer games, sync

    public void GetMyTrack(TrackStatus ok, TrackStatus fail)
    {
        // The null-conditional lambdas allow either track callback to be null.
        Post("/my_track", response => ok?.Invoke(response), response => fail?.Invoke(response), "level", InfoControl.DS_LVL + 1);
    }

    public void GetTrackWithID(int trackId, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/track", ok, fail, "track_id", trackId);
    }

    public void SaveMyTrack(TrackInfo track, ResponseFunction onResponse)
    {
        // The track is sent as a JSON string field; L10_SaveMyTrack uses the same path for the
        // other track type.
        Post("/save_track", onResponse, null, "track", JsonUtility.ToJson(track));
    }

    public void L10_SaveMyTrack(L10_TrackInfo track, ResponseFunction onResponse)
    {
        Post("/save_track", onResponse, null, "track", JsonUtility.ToJson(track));
    }

    public void MasterPlayerServer_Call(string roomName, int playerCount, int started, int grandPrix, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/master_player", ok, fail, "room_name", roomName, "player_count", playerCount, "started", started, "grand_prix", grandPrix);
    }

    /// <summary>
    /// fail is optional here and in AddPlayerInGame; ChangeGameStatus makes both callbacks
    /// optional.
    /// </summary>
    public void CreateGame(string roomName, int level, int players, int type, ResponseFunction ok, ResponseFunction fail = null)
    {
        Post("/create_game", ok, fail, "room_name", roomName, "level", level, "players", players, "type", type);
    }

    public void AddPlayerInGame(int gameId, int playerType, ResponseFunction ok, ResponseFunction fail = null)
    {
        Post("/add_player", ok, fail, "game_id", gameId, "player_type", playerType);
    }

    public void ChangeGameStatus(int gameId, int status, ResponseFunction ok = null, ResponseFunction fail = null)
    {
        Post("/game_status", ok, fail, "game_id", gameId, "status", status);
    }

    public void UpdateTimeTrialPosition(int gameId, int userId, int ttPos, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/time_trial_position", ok, fail, "game_id", gameId, "user_id", userId, "tt_pos", ttPos);
    }

    public void SyncMoveHistory(ResponseFunction ok, ResponseFunction fail)
    {
        GameSequenceRecorder sequence = InfoControl.gameSequence;
        // Serialize runs when the call is made, so moves recorded afterwards are not part of this
        // request.
        Post("/sync_move_history", ok, fail, "level", sequence.level, "sub_level", sequence.subLevel, "game_data", sequence.Serialize());
    }

    public void EndGame(int tournamentId, int gameId, int result, int winnerId, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/end_game", ok, fail, "tournament_id", tournamentId, "game_id", gameId, "result", result, "winner_id", winnerId);
    }

    public void CancelGame(int gameId, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/cancel_game", ok, fail, "game_id", gameId);
    }

    public void GetReward(int gameId, int playerId, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/reward", ok, fail, "game_id", gameId, "player_id", playerId);
    }

    public void BetOnPlayer(int gameId, int betPlayerId, int ttPos, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/bet", ok, fail, "game_id", gameId, "bet_player_id", betPlayerId, "tt_pos", ttPos);
    }

    public void TRGameBalanceDeduction(string ticket, string userIds, ResponseFunction ok, ResponseFunction fail)
    {
        Post("/tr_balance_deduction", ok, fail, "ticket", ticket, "user_ids", userIds);
    }

    /// <summary>
    /// Sends the race stats for the level (-1 when a robot won) and keeps them for the stats panels.
    /// </summary>
    public void sync(int level)
    {
        // The stats are changed in place on the shared InfoControl object, and prevStats then
        // refers to that same object, so later changes to gameStats also show in prevStats until
        // Reset replaces it.
        GameStats stats = InfoControl.gameStats;
        stats.level = level;
        stats.SubLevel = InfoControl.DS_SUB_LVL;
        stats.trackID = InfoControl.trackID;
        prevStats = stats;
        // Sent with no callbacks, so the result is never reported and a failure is only logged.
        Post("/sync", null, null, "level", level, "stats", stats.ToJson());
    }
}
