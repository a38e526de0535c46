/*
 * Wraps the Facebook SDK in a MonoBehaviour whose constructor stores itself as Instance. Init
 * calls FB.Init. On completion it logs in on the next frame if needed, and LoginCallback then
 * requests the user's id, name, email and friends. Those fill Main.Instance.Profile, which is
 * saved before EventManager.FacebookLoaded is raised. The remaining methods send app requests and
 * check whether the user likes a page, reporting through callbacks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Facebook;

public class FacebookManager:MonoBehaviour
{
	
	public FacebookManager()
	{
		m_instance=this;
	}
	
	private static FacebookManager m_instance=null;
	public static FacebookManager Instance{get{return m_instance;}}

	public void Init()
	{
		string app_id="YOUR_FACEBOOK_APP_ID";

		// Data.free_limited switches initialisation to a separate app id.
		if(Data.free_limited)
		{
			app_id="YOUR_LIMITED_FACEBOOK_APP_ID";
		}

		ConsoleLog.Log("FB.Init with app id = "+app_id);

		// OnHideUnity is registered as the SDK's hide callback, which pauses and resumes game
		// time.
		FB.Init(SetInit,app_id,true,true,true,false,true,OnHideUnity,null);
	}

	private static FacebookDelegate hs;
	
	private void SetInit()
	{
		// Login is deferred to the next frame through EventManager rather than run inside the
		// SDK's init callback.
		EventManager.Instance.InvokeNextFrame(delegate {
		
			if(!FB.IsLoggedIn)
			{
				FB.Login("basic_info",LoginCallback);
			}
			else
			{
				// With an existing session there is no login result, so null is passed and skips
				// the error check.
				LoginCallback(null);
			}
		});
	}
	
	private void OnHideUnity(bool isGameShown)
	{
		if (!isGameShown)
		{
			// Pause the game - we will need to hide
			Time.timeScale = 0;
		}
		else
		{
			// Resume the game - we're getting focus again
			Time.timeScale = 1;
		}
	}

	private void LoginCallback(FBResult result)
	{
		ConsoleLog.Log("Facebook Login Cb");

		if(result!=null)
		{
			if(result.Error!=null)
			{
				ConsoleLog.Log("Facebook Error : "+result.Error);
				return;
			}
		}
		
		if(!FB.IsLoggedIn) return;
		
		ConsoleLog.Log("Facebook Logged in with user id: "+FB.UserId+" "+FB.IsLoggedIn);
		if(result!=null&&result.Text!=null)
		{
			ConsoleLog.Log("Text:"+result.Text);
		}


		// An id of "0" or an empty id is treated as having no Facebook id and is not stored.
		if(FB.UserId!="0"&&FB.UserId!=String.Empty)
		{
			Main.Instance.Profile.Fbid=FB.UserId;
		}
		 
		{
			Dictionary<string,string> userparams=null;
			FB.API("/me?access_token="+FB.AccessToken+"&fields=id,name,email,friends.fields(name,id,installed)",Facebook.HttpMethod.GET,delegate(FBResult fbres){
				
				string fbuserdata=fbres.Text;
				
				ConsoleLog.Log("Facebook Api response: "+fbuserdata);
				
				if(fbuserdata==string.Empty||(fbres!=null&&fbres.Error!=null))
				{
					ConsoleLog.Log("Facebook Error : "+fbres.Error);
				}
				else
				{
					Dictionary<string,object> userdata=fbuserdata.dictionaryFromJson();
					// Name and email are only filled in while they still hold the "localuser"
					// placeholder, so values already set are kept.
					if(Main.Instance.Profile.Username=="localuser")
					{
						Main.Instance.Profile.Username=userdata.GetFieldValue<string>("name");
					}

					if(Main.Instance.Profile.Email=="localuser")
					{
						Main.Instance.Profile.Email=userdata.GetFieldValue<string>("email");
					}
					
					Dictionary<string,object> friends=userdata.GetFieldValue<Dictionary<string,object>>("friends");
					
					// Friends are stored as the raw parsed JSON entries from the "data" array.
					Main.Instance.Profile.FbFriends=friends.GetFieldValue<List<System.Object>>("data");
					
					Main.Instance.Profile.Save(true);
					
					EventManager.Instance.FacebookLoaded();
				}
				
			},userparams);

		}
		
	}

	public void SendAppRequest(string message,string fbid,string data)
	{
		ConsoleLog.Log("SendAppRequest to "+fbid+" : "+message+" with data: "+data);
		// Sends to a single recipient, reusing the message as the request title.
		FB.AppRequest(message,new string[]{fbid},null,null,null,data,message,null);
	}

	public void AppRequestDialog(string message,string data,Action<Dictionary<string,object>> responsecb)
	{
		// With no recipients the SDK lets the user choose. The parsed JSON response is passed to
		// responsecb only on success, and not at all on error.
		FB.AppRequest(message,null,null,null,null,data,message,delegate(FBResult fbres){

			string fbdata=fbres.Text;

			ConsoleLog.Log("Facebook Api response: "+fbdata);

			if(fbdata==string.Empty||(fbres!=null&&fbres.Error!=null))
			{
				ConsoleLog.Log("Facebook Error : "+fbres.Error);
			}
			else
			{
				Dictionary<string,object> requestresponse=fbdata.dictionaryFromJson();
				if(responsecb!=null) responsecb(requestresponse);
			}

		});
	}

	public void CheckFacebookLike(string pageid, Action<bool> onlikechecked)
	{
		// onlikechecked is called once per response: true only on a match, false on an API error,
		// a parse failure or a mismatch.
		FB.API("me/likes/"+pageid+"?access_token="+FB.AccessToken,Facebook.HttpMethod.GET,delegate(FBResult fbres){

			string fbdata=fbres.Text;
			
			ConsoleLog.Log("Facebook Api response: "+fbdata);
			
			if(fbdata==string.Empty||(fbres!=null&&fbres.Error!=null))
			{
				ConsoleLog.Log("Facebook Error : "+fbres.Error);
				onlikechecked(false);
			}
			else
			{
				try
				{
					Dictionary<string,object> data=fbdata.dictionaryFromJson();
					List<object> likes=data["data"] as List<object>;
					
					Dictionary<string,object> page=likes[0] as Dictionary<string,object>;
					
					// Only the first like entry is examined, and both its name and its id must
					// match.
					if(page["name"].ToString()=="Front Wars"&&page["id"].ToString()==pageid)
					{
						onlikechecked(true);
					}
					else
					{
						onlikechecked(false);
					}
				}
				catch(Exception e)
				{
					ConsoleLog.Log("Facebook Error : "+e.Message);
					onlikechecked(false);
				}
			}

		},null);

	}

}
