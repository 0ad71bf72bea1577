/*
 * Base component that caches its GameObject and Transform on first access and wraps Unity's
 * name-based Invoke and coroutine calls in delegate and handle forms.
 */
using System;
using System.Collections;
using UnityEngine;

public class GameElement : MonoBehaviour
{
	private Ref<GameObject> goRef;

	private Ref<Transform> trRef;

	public GameObject go
	{
		get
		{
			if (!goRef.isSet)
			{
				goRef.Set(gameObject);
			}
			return goRef.reference;
		}
	}

	public Transform tr
	{
		get
		{
			if (!trRef.isSet)
			{
				trRef.Set(transform);
			}
			return trRef.reference;
		}
	}

	protected void CancelInvoke(Action method)
	{
		base.CancelInvoke(method.Method.Name);
	}

	/// <summary>
	/// Unity looks the method up by name on this component, so the delegate must be a named method
	/// of this object.
	/// </summary>
	protected void Invoke(Action method, float delay)
	{
		Invoke(method.Method.Name, delay);
	}

	public IEnumerator StartCoroutineYield(IEnumerator coroutine, bool waitForIt)
	{
		if (waitForIt)
		{
			yield return StartCoroutine(coroutine);
		}
		else
		{
			StartCoroutine(coroutine);
		}
	}

	protected IEnumerator InvokeActionCO(Action action, float delay)
	{
		yield return new WaitForSeconds(delay);
		action?.Invoke();
	}

	/// <summary>
	/// Any coroutine already held in co is stopped before the new one is stored there, so each
	/// handle runs at most one.
	/// </summary>
	public void RestartCoroutine(ref Coroutine co, IEnumerator coroutine)
	{
		if (co != null)
		{
			StopCoroutine(co);
		}
		co = StartCoroutine(coroutine);
	}
}
