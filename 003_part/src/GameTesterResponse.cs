/*
 * Turns a web request's outcome into a code and message pair. Transport or HTTP failures become
 * HttpError with the request's error text. Otherwise the body is read as JSON with an integer code
 * and a string message. A parse exception becomes ResponseParseError carrying the exception text,
 * so callers always get a value rather than an exception.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public struct GameTesterResponse
{
    public GameTesterResponseCode Code { get; private set; }
    public string Message { get; private set; }

    public static GameTesterResponse Parse(UnityWebRequest request)
    {
        if (request.isNetworkError || request.isHttpError) 
        {
            return HttpError(request.error);
        }

        return ParseResponse(request.downloadHandler.text);
    }

    public static GameTesterResponse ParseResponse(string webResult)
    {
        try
        {
            var json = JsonUtility.FromJson<ResponseJson>(webResult);
            // The integer from the JSON is cast to the enum without checking that it names a
            // defined member.
            var response = new GameTesterResponse
            {
                Code = (GameTesterResponseCode)json.code,
                Message = json.message
            };
            return response;
        }
        catch (Exception e)
        {
            return new GameTesterResponse
            {
                Code = GameTesterResponseCode.ResponseParseError,
                Message = e.Message
            };
        }
    }

    public static GameTesterResponse HttpError(string error)
    {
        return new GameTesterResponse
        {
            Code = GameTesterResponseCode.HttpError,
            Message = error
        };
    }

    public override string ToString()
    {
        // Enum.GetName yields null for an undefined code, so such values print with an empty name
        // between the number and the closing bracket.
        return string.Format("[({0}){1}] {2}",
            (int)Code, Enum.GetName(typeof(GameTesterResponseCode), Code), Message);
    }

    [Serializable]
    public class ResponseJson
    {
        public int code;
        public string message;
    }
}
