// Replacement for the third-party UnityMainThreadDispatcher script, compiled into the game:
// actions queued from any thread run in order on the player loop, one batch a frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnityMainThreadDispatcher : MonoBehaviour
{
	private static readonly Queue<Action> executionQueue = new Queue<Action>();
	private static UnityMainThreadDispatcher instance;

	public static UnityMainThreadDispatcher Instance()
	{
		if (instance is null)
			throw new Exception("UnityMainThreadDispatcher could not find the UnityMainThreadDispatcher object. Please ensure you have added it to your scene.");
		return instance;
	}

	private void Awake()
	{
		instance = this;
	}

	private void OnDestroy()
	{
		if (ReferenceEquals(instance, this))
			instance = null;
	}

	public void Update()
	{
		Action[] actions;
		lock (executionQueue)
		{
			actions = executionQueue.ToArray();
			executionQueue.Clear();
		}
		foreach (var action in actions)
		{
			try { action(); }
			catch (Exception e) { Debug.LogException(e); }
		}
	}

	public void Enqueue(Action action)
	{
		lock (executionQueue)
			executionQueue.Enqueue(action);
	}
}
