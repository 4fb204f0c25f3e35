/*
 * Bridges local notifications to an Android Java plugin. Init fetches the plugin's singleton and
 * registers a Java callback proxy. Schedule and Cancel forward calls keyed by the notification
 * type's integer value. The proxy routes received notifications to OnNotificationReceived and
 * stores launch data in LaunchNotificationUserInfo. Init must run before Schedule or Cancel.
 */
using System;
using UnityEngine;


public class AndroidNotificationManager
{
	private static AndroidNotificationManager instance;
	private NotificationCallbackHandler handler;
	private AndroidJavaObject nativeObject;
	/// <summary>
	/// The empty default delegate lets the proxy raise the event without a null check when nobody
	/// subscribes.
	/// </summary>
	public event Action<string> OnNotificationReceived = delegate
	{
	};

	private AndroidNotificationManager()
	{
	}

	public static AndroidNotificationManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new AndroidNotificationManager();
			}
			return instance;
		}
	}

	public string LaunchNotificationUserInfo { get; private set; }

	public void Init()
	{
		// Reset on each Init, so launch data only reflects what the plugin reports after this
		// call.
		LaunchNotificationUserInfo = string.Empty;
		handler = new NotificationCallbackHandler();
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.torralio.DeadAheadTactics.UnityNotifications"))
		{
			nativeObject = androidJavaClass.CallStatic<AndroidJavaObject>("Instance", new object[0]);
		}
		nativeObject.Call("Init", new object[]
		{
			handler
		});
	}

	public void Schedule(NotificationType type, string text, string eventData, double delay)
	{
		// Delay is given in seconds and sent as rounded milliseconds; for example, 1.5 becomes
		// 1500.
		nativeObject.Call("Schedule", new object[]
		{
			(int)type,
			Application.productName,
			text,
			Mathf.RoundToInt((float)(delay * 1000.0)),
			eventData
		});
	}

	public void Cancel(NotificationType type)
	{
		nativeObject.Call("Cancel", new object[]
		{
			(int)type
		});
	}

	private class NotificationCallbackHandler : AndroidJavaProxy
	{
		public NotificationCallbackHandler() : base("com.torralio.DeadAheadTactics.INotificationCallbackHandler")
		{
		}

		/// <summary>
		/// Called from Java through the proxy, and reaches the manager through the static instance
		/// created by the Instance getter.
		/// </summary>
		public void RaiseLocalNotificationReceived(int id, string eventData)
		{
			instance.OnNotificationReceived(eventData);
		}

		/// <summary>
		/// Only stores the data; callers read it later through LaunchNotificationUserInfo.
		/// </summary>
		private void HandleLocalNotificationOnLaunch(int id, string eventData)
		{
			instance.LaunchNotificationUserInfo = eventData;
		}
	}
}
