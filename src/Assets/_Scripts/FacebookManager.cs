using UnityEngine;
using Facebook.Unity;
using System.Collections.Generic;
using System;

//This script is responsible for handling all Facebook-related operations

public class FacebookManager : MonoBehaviour {
	[System.Serializable]
	public class ShareData
	{
		public string title = "title";
		public string description = "description";
		public ShareData(string title,string description){
			this.title = title;
			this.description = description;
		}
	}

	public static FacebookManager instance = null;
	Action<bool> loginCallback;
	void Awake(){
		// The last object to run Awake becomes the shared instance.
		instance = this;
		if (!FB.IsInitialized) {
			// Initialize the Facebook SDK
			FB.Init(InitCallback, OnHideUnity);
		}
		else
		{
			// Already initialized, signal an app activation App Event
			FB.ActivateApp();
		}
	}
	private void InitCallback ()
	{
		if (FB.IsInitialized) {
			// Signal an app activation App Event
			FB.ActivateApp();
		} else {
			Debug.Log("Failed to Initialize the Facebook SDK");
		}
	}
	
	private void OnHideUnity (bool isGameShown)
	{
		// A timeScale of 0 freezes scaled time while the SDK covers the game. It is restored to 1,
		// not to any earlier value.
		if (!isGameShown) {
			// Pause the game - we want to stop the game running in background because it will playing the game not in focused.
			Time.timeScale = 0;
		} else {
			// Resume the game - we're getting focus again
			Time.timeScale = 1;
		}
	}
	
	#region FACEBOOK LOGIN-FUNCTIONS

	public void logIn(Action<bool> loginCallback)
	{
		if (FB.IsInitialized) {
			var perms = new List<string>(){"public_profile","email","user_friends"};
			GameEngine.instance.OnApplicationPause(true);
			// Wraps the caller's callback so the pause is lifted before the caller hears the
			// result.
			this.loginCallback = (bool success)=>{
				GameEngine.instance.OnApplicationPause(false);
				loginCallback(success);
			};
			FB.LogInWithReadPermissions (perms, AuthCallback);
        } else {
			// If the SDK is not ready, the caller gets false at once and the game is never paused.
			loginCallback(false);
		}
	}
	
	public void logOut ()
	{
		if (FB.IsInitialized) {
			FB.LogOut ();
		}
	}
	
	private void AuthCallback (ILoginResult result)
	{
		if (FB.IsLoggedIn) {
			// AccessToken class will have session details
			var aToken = AccessToken.CurrentAccessToken;
			// Print current access token's User ID
			Debug.Log (aToken.UserId);
			// Print current access token's granted permissions
			foreach (string perm in aToken.Permissions) {
				Debug.Log (perm);
			}
		} else {
			Debug.Log ("User cancelled login");
		}
		// Reports the SDK's login state rather than the result object, so a user who was already
		// logged in also gets true.
		loginCallback (FB.IsLoggedIn);
	}
	
	#endregion
	
	#region FACEBOOK INVITE-FUNCTIONS

	public void invite (ShareData sharedata)
	{
		// This pause is lifted only in AppRequestCallback.
		GameEngine.instance.OnApplicationPause (true);

		FB.AppRequest (
			sharedata.description,
			null,
			null,
			null,
			null,
			sharedata.title,
			null,
			AppRequestCallback
		);
	}
	
	private void AppInviteCallback (IAppInviteResult result)
	{
		GameEngine.instance.OnApplicationPause(false);
		Debug.Log (result.RawResult);
	}

	private void AppRequestCallback (IAppRequestResult result)
	{
		GameEngine.instance.OnApplicationPause (false);
		Debug.Log(result.RawResult);
	}
	
	#endregion
	
	#region FACEBOOK SHARE-FUNCTIONS
	
	public void share (ShareData sharedata, Action<bool> onResult)
	{
		GameEngine.instance.OnApplicationPause (true);
		FB.ShareLink (
			new System.Uri ("http://apps.facebook.com/" + FB.AppId),
			sharedata.title,
			sharedata.description,
			new System.Uri ("http://game.example/wp-content/uploads/sites/2/2014/12/icon_512.jpg"),
			(IShareResult result) => {
				GameEngine.instance.OnApplicationPause (false);
				// A cancel or an error gives false. Any other result gives true, with or without a
				// PostId.
				if (result.Cancelled || !String.IsNullOrEmpty (result.Error)) {
					onResult (false);
				} else if (!string.IsNullOrEmpty (result.PostId)) {
					onResult (true);
				} else {
					// Share succeeded without postID
					onResult (true);
				}
			});
	}

	#endregion
}
