/*
 * Helpers for running delegates without letting a thrown exception or a null delegate reach the
 * caller, and for scheduling delegates through CoroutineManager. The CallInTryCatch pair logs any
 * exception, and the generic form then returns a fallback value. The TryCall overloads skip a null
 * delegate and report whether anything ran. The scheduling methods wrap an action in a short
 * coroutine that yields one instruction and then calls the action, using the extended object as
 * the CoroutineManager key, so StopAllCoroutines with an equal key cancels calls still pending.
 */
using System;
using System.Collections;
using UnityEngine;

namespace ZensaLor
{
	public static class ActionUtils
	{
		/// <summary>
		/// Private key shared by CallInForeground and CallInBackground, so their queued calls are
		/// grouped under one host id.
		/// </summary>
		private static object _coroutineManagerKey = new object();

		public static void CallInTryCatch(Action action, string errorLogPrefixOnException = null)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				// A null or empty prefix falls back to a fixed label, so the log line always reads
				// "label: exception".
				if (string.IsNullOrEmpty(errorLogPrefixOnException))
					errorLogPrefixOnException = "Caught Exception";
				Debug.LogError(string.Format("{0}: {1}", errorLogPrefixOnException, e));
			}
		}

		public static T CallInTryCatch<T>(Func<T> func, T resultOnException, string errorLogPrefixOnException = null)
		{
			try
			{
				return func();
			}
			catch (Exception e)
			{
				if (string.IsNullOrEmpty(errorLogPrefixOnException))
					errorLogPrefixOnException = "Caught Exception";
				Debug.LogError(string.Format("{0}: {1}", errorLogPrefixOnException, e));

				// For example, CallInTryCatch(() => int.Parse(s), -1) logs and yields -1 when s is
				// not a number.
				return resultOnException;
			}
		}

		/// <summary>
		/// Returns false without calling when the delegate is null; exceptions thrown by the action
		/// itself are not caught here.
		/// </summary>
		public static bool TryCall(this Action action)
		{
			if (action != null)
			{
				action();
				return true;
			}

			return false;
		}

		public static bool TryCall<T>(this Action<T> action, T obj)
		{
			if (action != null)
			{
				action(obj);
				return true;
			}

			return false;
		}

		public static bool TryCall<T1, T2>(this Action<T1, T2> action, T1 arg1, T2 arg2)
		{
			if (action != null)
			{
				action(arg1, arg2);
				return true;
			}

			return false;
		}

		public static bool TryCall<T1, T2, T3>(this Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3)
		{
			if (action != null)
			{
				action(arg1, arg2, arg3);
				return true;
			}

			return false;
		}

		public static bool TryCall<T1, T2, T3, T4>(this Action<T1, T2, T3, T4> action, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
		{
			if (action != null)
			{
				action(arg1, arg2, arg3, arg4);
				return true;
			}

			return false;
		}

		public static void CallDelayed(this object key, float delaySeconds, Action action)
		{
			// Defaults to game time, so the delay becomes Unity's WaitForSeconds.
			CallDelayed(key, delaySeconds, TimeType.GameTime, action);
		}

		public static void CallDelayed(this object key, float delaySeconds, TimeType timeType, Action action)
		{
            YieldInstruction delayInstruction = null;
			// Real time resolves to this namespace's own WaitForSecondsRealtime, which
			// CoroutineManager waits on with a real-time timer; game time uses Unity's
			// WaitForSeconds.
			if (timeType == TimeType.RealTime)
                delayInstruction = new WaitForSecondsRealtime(delaySeconds);
			else
				delayInstruction = new WaitForSeconds(delaySeconds);

			CoroutineManager.StartCoroutine(key, CallAfterYieldInstruction(delayInstruction, action));
		}

		public static void CallAfterFixedUpdate(this object key, Action action)
		{
			CoroutineManager.StartCoroutine(key, CallAfterYieldInstruction(new WaitForFixedUpdate(), action));
		}

		public static void CallNextFrame(this object key, Action action)
		{
			CoroutineManager.StartCoroutine(key, CallAfterYieldInstruction(new WaitForEndOfFrame(), action));
		}

		public static void CallWhenTrue(this object key, Func<bool> query, Action action)
		{
			CoroutineManager.StartCoroutine(key, CallAfterYieldInstruction(new WaitUntilTrue(query), action));
		}

		/// <summary>
		/// The lambda captures the WaitUntilTrue instance because CoroutineManager writes
		/// HasTimedOut on that same object, and reading it after the wait decides which callback
		/// runs.
		/// </summary>
		public static void CallWhenTrue(this object key, Func<bool> query, float timeoutSeconds, Action action, Action actionTimedOut)
		{
			WaitUntilTrue waitUntilTrue = new WaitUntilTrue(timeoutSeconds, query);
			Action actionToPerform = () =>
			{
				if (!waitUntilTrue.HasTimedOut)
				{
					ActionUtils.TryCall(action);
				}
				else
				{
					ActionUtils.TryCall(actionTimedOut);	
				}
			};

			CoroutineManager.StartCoroutine(key, CallAfterYieldInstruction(waitUntilTrue, actionToPerform));
		}

		/// <summary>
		/// Yields first and calls afterwards; StartCoroutine without a thread type runs this on the
		/// foreground thread.
		/// </summary>
		private static IEnumerator CallAfterYieldInstruction(YieldInstruction yieldInstruction, Action action)
		{
			yield return yieldInstruction;
			TryCall(action);
		}

		public static void CallInForeground(Action action)
		{
			// On the main thread the action runs synchronously; from any other thread
			// StartCoroutine queues it, and the manager's per-frame pump runs it on a later frame.
			if (CoroutineManager.IsInForegroundThread)
			{
				TryCall(action);
			}
			else
			{
				CoroutineManager.StartCoroutine(_coroutineManagerKey, CallBeforeYieldInstruction(null, action));
			}
		}

		public static void CallInBackground(Action action)
		{
			CoroutineManager.StartCoroutine(_coroutineManagerKey, CoroutineManager.ThreadType.Background, CallBeforeYieldInstruction(null, action));
		}

		/// <summary>
		/// Calls the action on the coroutine's first step; the yield after it just ends the
		/// routine.
		/// </summary>
		private static IEnumerator CallBeforeYieldInstruction(YieldInstruction yieldInstruction, Action action)
		{
			TryCall(action);
			yield return yieldInstruction;
		}
	}
}
