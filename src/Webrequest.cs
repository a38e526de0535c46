// One request to the game server (or an image download), added as a component per request; it destroys itself once the callback has the answer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class Webrequest : MonoBehaviour
{
	public enum RequestStatus { RequestSucceeded, Failed }

	// The server base address: setting GAME_SERVER_URL, by default the local server stand-in.
	public static string ServerUrl
	{
		get
		{
			string url = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
			return string.IsNullOrEmpty(url) ? "http://127.0.0.1:8080/" : url;
		}
	}

	//-------------------------------------------------------------
	public void SendJsonRequest(string action, string json, Action<RequestStatus, string, object> callback)
	{
		SendJsonRequest(action, ServerUrl, json, callback);
	}

	//-------------------------------------------------------------
	public void SendJsonRequest(string action, string url, string json, Action<RequestStatus, string, object> callback)
	{
		StartCoroutine(PostJson(url + action, json, callback));
	}

	//-------------------------------------------------------------
	// The reply must be a JSON object; no answer, an HTTP error or anything else is a failure.
	protected IEnumerator PostJson(string address, string json, Action<RequestStatus, string, object> callback)
	{
		WWW www = new WWW(address, Encoding.UTF8.GetBytes(json));
		yield return www;
		Dictionary<string, object> reply = null;
		string text = www.error == null ? www.text : www.error;
		if (www.error == null)
		{
			try
			{
				reply = www.text.dictionaryFromJson();
			}
			catch (Exception e)
			{
				ConsoleLog.Log("Unreadable reply from " + address + ": " + e.Message);
			}
		}
		else
		{
			ConsoleLog.Log("Request " + address + " failed: " + www.error);
		}
		Destroy(this);
		if (callback != null)
			callback(reply != null ? RequestStatus.RequestSucceeded : RequestStatus.Failed, text, reply);
	}

	//-------------------------------------------------------------
	public void RequestImage(string url, Action<Texture2D> callback)
	{
		StartCoroutine(GetImage(url, callback));
	}

	//-------------------------------------------------------------
	// A failed download is only logged: the callback gets no texture.
	protected IEnumerator GetImage(string url, Action<Texture2D> callback)
	{
		WWW www = new WWW(url);
		yield return www;
		Destroy(this);
		if (www.error != null)
			ConsoleLog.Log("Image " + url + " failed: " + www.error);
		else if (callback != null)
			callback(www.texture);
	}

	//-------------------------------------------------------------
	public static string md5(string s)
	{
		return s.md5();
	}
}
