/*
 * Runs actions on Unity's main thread. Init creates one instance that persists across scenes, and
 * its Awake records the id of the current thread as the main thread. BeginInvokeOnMainThread runs
 * an action at once when called on that thread and otherwise queues it under a lock. Update drains
 * the queue every frame.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class MainThreadQueue : MonoBehaviour
{
	public static MainThreadQueue Instance { get; private set; }

	private int mainThreadId;
    private Queue<Action> mainThreadActions;

	public static void Init()
    {
		if (Instance == null)
        {
			var gameObject = new GameObject(nameof(MainThreadQueue));
			gameObject.AddComponent<MainThreadQueue>();
			DontDestroyOnLoad(gameObject);
		}
	}
	
    private void Awake()
    {
		if (Instance != null)
			throw new InvalidOperationException();

		Instance = this;
		this.mainThreadId = Thread.CurrentThread.ManagedThreadId;
		this.mainThreadActions = new Queue<Action>();
	}

	private void Update()
    {
		// The count is read outside the lock as a cheap check; an action queued just after this
		// check is picked up next frame.
		if (this.mainThreadActions.Count > 0)
		{
			lock (this.mainThreadActions)
			{
				while (this.mainThreadActions.Count > 0)
				{
					var action = this.mainThreadActions.Dequeue();
					// Actions run while the lock is held, so other threads trying to queue must
					// wait until the whole queue has been drained.
					action();
				}
			}
		}
	}
	
	public void BeginInvokeOnMainThread(Action action)
	{
		if (Thread.CurrentThread.ManagedThreadId == this.mainThreadId)
		{
			action();
		}
		else
		{
			lock (this.mainThreadActions)
				this.mainThreadActions.Enqueue(action);
		}
	}
}
