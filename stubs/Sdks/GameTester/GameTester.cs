// Stand-in for the GameTester SDK (stubs/Sdks/GameTester): the player-testing service's client; each call is a real form POST through UnityWebRequest, its reply read by the game's GameTesterResponse.
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public enum GameTesterMode
{
    Production
}

public enum GameTesterResponseCode
{
    ResponseParseError = -2,
    HttpError = -1,
    Success = 1,
    InvalidDeveloperToken = 2,
    InvalidPlayerPin = 3
}

/// <summary>The reply to Api.Auth: the plain response plus, on success, who signed in and the token for later calls.</summary>
public struct GameTesterPlayerAuthResponse
{
    public GameTesterResponseCode Code { get; private set; }
    public string Message { get; private set; }
    public string PlayerName { get; private set; }
    public string PlayerToken { get; private set; }

    internal static GameTesterPlayerAuthResponse Parse(UnityWebRequest request)
    {
        var response = GameTesterResponse.Parse(request);
        var auth = new GameTesterPlayerAuthResponse { Code = response.Code, Message = response.Message };
        if (response.Code == GameTesterResponseCode.Success)
        {
            var json = JsonUtility.FromJson<AuthJson>(request.downloadHandler.text);
            auth.PlayerName = json.playerName;
            auth.PlayerToken = json.playerToken;
        }
        return auth;
    }

    [Serializable]
    private class AuthJson
    {
        public string playerName;
        public string playerToken;
    }
}

public static class GameTester
{
    /// <summary>The only mode is Production, so every call goes to this address.</summary>
    private const string ProductionUrl = "https://api.gametester.gg/gametester/";

    private static string developerToken = "";
    private static string playerPin = "";
    private static string playerToken = "";
    private static bool logRequests;

    public static void Initialize(GameTesterMode mode, string developerToken, bool logRequests)
    {
        GameTester.developerToken = developerToken ?? "";
        GameTester.logRequests = logRequests;
    }

    public static void SetPlayerPin(string pin) => playerPin = pin ?? "";

    public static void SetPlayerToken(string token) => playerToken = token ?? "";

    /// <summary>Coroutines for the service's calls: POST {base}auth, datapoint and unlock.</summary>
    public static class Api
    {
        public static IEnumerator Auth(Action<GameTesterPlayerAuthResponse> callback)
        {
            var form = NewForm();
            form.AddField("player_pin", playerPin);
            return Post("auth", form, request => callback?.Invoke(GameTesterPlayerAuthResponse.Parse(request)));
        }

        public static IEnumerator Datapoint(int datapoint, Action<GameTesterResponse> callback)
        {
            var form = NewForm();
            form.AddField("player_token", playerToken);
            form.AddField("datapoint", datapoint);
            return Post("datapoint", form, request => callback?.Invoke(GameTesterResponse.Parse(request)));
        }

        public static IEnumerator UnlockTest(Action<GameTesterResponse> callback)
        {
            var form = NewForm();
            form.AddField("player_token", playerToken);
            return Post("unlock", form, request => callback?.Invoke(GameTesterResponse.Parse(request)));
        }

        private static WWWForm NewForm()
        {
            var form = new WWWForm();
            form.AddField("developer_token", developerToken);
            return form;
        }

        private static IEnumerator Post(string path, WWWForm form, Action<UnityWebRequest> done)
        {
            var request = UnityWebRequest.Post(ProductionUrl + path, form);
            yield return request.SendWebRequest();
            if (logRequests)
            {
                Debug.Log("GameTester " + path + ": " + request.responseCode + " " + (request.downloadHandler?.text ?? request.error));
            }
            done(request);
        }
    }
}
