/*
 * Runs IEnumerator routines either as Unity coroutines on the main thread or as blocking loops on
 * thread-pool threads, and lets one routine switch sides by yielding MoveToBackgroundThread or
 * MoveToForegroundThread. One manager object, created on the main thread, runs
 * RoutineThreadSwitcher every frame to drain lock-protected queues that other threads fill. Each
 * key maps by hash code to its own hidden host object, so stopping a key stops that host's Unity
 * coroutines and flags its recorded pool threads in a stop list that background loops poll.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Threading;
using System.Reflection;

namespace ZensaLor
{
	/// <summary>
	/// Background coroutine manager -- Launch coroutines offscreen without a Unity specific object running as host
	/// </summary>
	public class CoroutineManager : MonoBehaviour
	{
		public enum ThreadType
		{
			Foreground,
			Background
		}

		/// <summary>
		/// The host id is the key's GetHashCode, so distinct keys with equal hash codes share a
		/// host and are stopped together.
		/// </summary>
		private class RoutineHostIdPair
		{
			public readonly IEnumerator Routine;
			public readonly int HostId;

			public RoutineHostIdPair(object key, IEnumerator routine)
			{
				HostId = key.GetHashCode();
				Routine = routine;
			}
		}

		/// <summary>
		/// Milliseconds a background thread sleeps between polls of a WaitUntilTrue query, a
		/// StartAndWaitForCoroutine flag and the stop list.
		/// </summary>
		private const int BACKGROUND_THREAD_QUERY_FREQUENCY = 50;

		private static CoroutineManager _instance;
		/// <summary>
		/// Host objects by id; read and written only on main-thread paths, so it takes no lock.
		/// </summary>
		private static Dictionary<int, MonoBehaviour> _hosts = new Dictionary<int, MonoBehaviour>();
		/// <summary>
		/// Cross-thread queues, each locked on itself by writers and drained once per frame by
		/// RoutineThreadSwitcher.
		/// </summary>
		private static List<RoutineHostIdPair> _routinesToMoveToBackgroundThread = new List<RoutineHostIdPair>();
		private static List<RoutineHostIdPair> _routinesToMoveToForegroundThread = new List<RoutineHostIdPair>();
		private static List<IEnumerator> _routinesToStartInForegroundThread = new List<IEnumerator>();
		/// <summary>
		/// Pool threads currently running a routine, by host id; guarded by locking this
		/// dictionary, which a stop reads to find threads to flag.
		/// </summary>
		private static Dictionary<int, List<Thread>> _routinesRunningInBackgroundThread = new Dictionary<int, List<Thread>>();
		/// <summary>
		/// ManagedThreadIds of background routines asked to stop; a thread's id is removed when its
		/// work item ends so a reused pool thread is not stopped by an old request.
		/// </summary>
		private static List<int> _backgroundRoutineStopList = new List<int>();

		private static bool _hasInstance = false;
		private static Thread _unityMainThread = null;
		/// <summary>
		/// Set in OnDestroy so later StopAllCoroutines calls return at once.
		/// </summary>
		private static bool _hasInstanceBeenDestroyed = false;

		public static ThreadType CurrentThreadType { get { return IsInUnityMainThread() ? ThreadType.Foreground : ThreadType.Background; } }
		public static bool IsInForegroundThread { get { return CurrentThreadType == ThreadType.Foreground; } }
		public static bool IsInBackgroundThread { get { return CurrentThreadType == ThreadType.Background; } }
		
		/// <summary>
		/// Creates the manager lazily on first use; in the editor outside play mode it destroys any
		/// existing manager object instead, and CreateInstance refuses to build one there.
		/// </summary>
		private static CoroutineManager Instance
		{
			get
			{
				if (!_hasInstance)
				{
					CreateInstance();
				}
				else if (Application.isEditor && !Application.isPlaying)
				{
					DestroyInstance();
				}

				return _instance;
			}
		}

		/// <summary>
		/// A thread that is neither background nor pool, and on which reading Time.frameCount does
		/// not throw, is taken as the main thread and cached; until a positive result is cached,
		/// each call repeats the probe.
		/// </summary>
		private static bool IsInUnityMainThread()
		{
			if (_unityMainThread != null)
				return Thread.CurrentThread == _unityMainThread;

			bool isInUnityMainThread = !Thread.CurrentThread.IsBackground && !Thread.CurrentThread.IsThreadPoolThread;
			if (isInUnityMainThread)
			{
				try
				{
					int tempTime= Time.frameCount;
				}
				catch
				{
					isInUnityMainThread = false;
				}
			}

			if (isInUnityMainThread)
			{
				_unityMainThread = Thread.CurrentThread;
			}

			return isInUnityMainThread;
		}

		public static void Initialize()
		{
			CreateInstance();
		}

		private static void CreateInstance()
		{
			if (_hasInstance || (Application.isEditor && !Application.isPlaying))
				return;

			if (!IsInUnityMainThread())
			{
				Debug.LogError("Unable to create an instance of CoroutineManager from a background thread, call CoroutineManager.Initialize() from the Unity foreground thread during an Awake() or Start() method.");
				return;
			}

			GameObject instanceGameObject = new GameObject(typeof(CoroutineManager).Name);
			// DontDestroyOnLoad keeps the manager and the hosts parented under it alive across
			// scene loads.
			DontDestroyOnLoad(instanceGameObject);

			_instance = instanceGameObject.AddComponent<CoroutineManager>();
			_hasInstance = true;
			// Starts the per-frame pump; without it nothing queued from background threads would
			// run.
			_instance.StartCoroutine(_instance.RoutineThreadSwitcher());
		}

		private static void DestroyInstance()
		{
			if (_instance != null)
				DestroyImmediate(_instance.gameObject);
		}

		/// <summary>
		/// Ids from both maps are copied first because GetHostForId can add a host for an id that
		/// only had background threads, which would change _hosts during iteration.
		/// </summary>
		void OnDestroy()
		{
			List<int> currentHostIds = new List<int>();
			currentHostIds.AddRange(_hosts.Keys);

			lock (_routinesRunningInBackgroundThread)
			{
				currentHostIds.AddRange(_routinesRunningInBackgroundThread.Keys);
			}

			foreach (var hostId in currentHostIds)
			{
				StopAllCoroutinesForHostId(hostId);
			}

			_hasInstanceBeenDestroyed = true;
		}

		/// <summary>
		/// Starts a new coroutine in the foreground thread.
		/// </summary>
		public static void StartCoroutine(object key, IEnumerator routine)
		{
			StartCoroutine(key, ThreadType.Foreground, routine);
		}

		/// <summary>
		/// From a background thread a foreground request is wrapped in
		/// QueueStartOfForegroundCoroutine and queued; the pump starts that wrapper on the main
		/// thread, where it calls back in and takes the direct branch.
		/// </summary>
		public static void StartCoroutine(object key, ThreadType threadType, IEnumerator routine)
		{
			if (threadType == ThreadType.Foreground)
			{
				if (IsInBackgroundThread)
				{
					lock (_routinesToStartInForegroundThread)
					{
						_routinesToStartInForegroundThread.Add(QueueStartOfForegroundCoroutine(key, routine));	
					}
				}
				else
				{
					RoutineHostIdPair routineHostIdPair = new RoutineHostIdPair(key, routine);
					Instance.StartForegroundCoroutine(routineHostIdPair);
				}
			}
			else
			{
				RoutineHostIdPair routineHostIdPair = new RoutineHostIdPair(key, routine);
				Instance.StartBackgroundCoroutine(routineHostIdPair);
			}
		}

		/// <summary>
		/// Stops all coroutines for a given key.
		/// </summary>
		public static void StopAllCoroutines(object key)
		{
			if (_hasInstanceBeenDestroyed)
				return;
			
			// Same hash as RoutineHostIdPair uses, so it matches routines started with an equal
			// key.
			int hostId = key.GetHashCode();
			Instance.StopAllCoroutinesForHostId(hostId);
		}

		/// <summary>
		/// Off the main thread the stop is queued for the pump. On the main thread the host's Unity
		/// coroutines stop immediately, while background routines for the id are only flagged and
		/// end at their next stop-list check; looking up the host creates one if the id has none.
		/// </summary>
		private void StopAllCoroutinesForHostId(int hostId)
		{
			if (IsInBackgroundThread)
			{
				lock (_routinesToStartInForegroundThread)
				{
					_routinesToStartInForegroundThread.Add(QueueStopOfCoroutinesForHostId(hostId));
				}
				return;
			}

			MonoBehaviour host = Instance.GetHostForId(hostId);
			host.StopAllCoroutines();

			Instance.BackgroundRoutineStopListAddThreadsForHost_ThreadSafe(hostId);
		}

		private IEnumerator QueueStopOfCoroutinesForHostId(int hostId)
		{
			StopAllCoroutinesForHostId(hostId);
			yield return null;
		}

		private class CoroutineHost : MonoBehaviour
		{
		}

		private static IEnumerator QueueStartOfForegroundCoroutine(object key, IEnumerator routine)
		{
			StartCoroutine(key, ThreadType.Foreground, routine);
			yield return null;
		}

		/// <summary>
		/// Each frame drains in fixed order: queued starts, routines returning to the foreground,
		/// then routines leaving for the background. The unlocked Count checks only skip empty
		/// queues; anything added after a copy waits for the next frame.
		/// </summary>
		private IEnumerator RoutineThreadSwitcher()
		{
			while (true)
			{
				//Run any coroutines that were requested from the background thread
				if (_routinesToStartInForegroundThread.Count > 0)
				{
					foreach (var routine in CopyAndClearList_ThreadSafe(_routinesToStartInForegroundThread))
					{
						// The wrapper runs its body on this first step, so the real routine
						// reaches its host within this frame.
						base.StartCoroutine(routine);
					}
				}

				//Move routines to foreground thread
				if (_routinesToMoveToForegroundThread.Count > 0)
				{
					foreach (var routineHostPair in CopyAndClearList_ThreadSafe(_routinesToMoveToForegroundThread))
					{
						StartForegroundCoroutine(routineHostPair);
					}
				}

				//Move routines to background thread
				if (_routinesToMoveToBackgroundThread.Count > 0)
				{
					foreach (var routineHostPair in CopyAndClearList_ThreadSafe(_routinesToMoveToBackgroundThread))
					{
						StartBackgroundCoroutine(routineHostPair);
					}
				}

				yield return null;
			}
		}

		private void StartForegroundCoroutine(RoutineHostIdPair routineHostIdPair)
		{
			MonoBehaviour host = Instance.GetHostForId(routineHostIdPair.HostId);
			host.StartCoroutine(Instance.HandleForegroundRoutine(routineHostIdPair));
		}

		/// <summary>
		/// Each background routine occupies a pool thread for its whole run, because
		/// HandleBackgroundRoutine blocks until the routine ends, moves to the foreground or is
		/// stopped. The thread is registered under its host first so a stop issued meanwhile can
		/// flag it.
		/// </summary>
		private void StartBackgroundCoroutine(RoutineHostIdPair routineHostIdPair)
		{
			ThreadPool.QueueUserWorkItem(state =>
				{
					lock (_routinesRunningInBackgroundThread)
					{
						GetRunningThreadsListForHost(routineHostIdPair.HostId).Add(Thread.CurrentThread);
					}

					HandleBackgroundRoutine(routineHostIdPair);

					//Once coroutine completes, need to remove it from list of threads these are tracked in
					int threadsLeftInList = 0;
					lock (_routinesRunningInBackgroundThread)
					{
						GetRunningThreadsListForHost(routineHostIdPair.HostId).Remove(Thread.CurrentThread);
					}

					if (threadsLeftInList == 0)
					{
						// Clears this thread's id from the stop list so the next work item on the
						// reused pool thread is not stopped at once.
						BackgroundRoutineStopListRemoveThread_ThreadSafe(Thread.CurrentThread);
					}
				});
		}

		/// <summary>
		/// Drives the user enumerator by hand inside a Unity coroutine on the host, turning this
		/// file's instructions into end-of-frame polling and passing every other yielded value to
		/// Unity.
		/// </summary>
		private IEnumerator HandleForegroundRoutine(RoutineHostIdPair routineHostIdPair)
		{
			while (routineHostIdPair.Routine.MoveNext())
			{
				if (routineHostIdPair.Routine.Current is MoveToBackgroundThread)
				{
					lock (_routinesToMoveToBackgroundThread)
					{
						_routinesToMoveToBackgroundThread.Add(routineHostIdPair);
					}
					// Ends only this Unity coroutine; the same enumerator resumes from its next
					// step on a pool thread once the pump moves it.
					yield break;
				}
				else if (routineHostIdPair.Routine.Current is MoveToForegroundThread)
				{
				}
				else if (routineHostIdPair.Routine.Current is WaitForSecondsRealtime)
				{
					// Waits one end-of-frame before starting the timer.
					yield return new WaitForEndOfFrame();

					float waitTime = (routineHostIdPair.Routine.Current as WaitForSecondsRealtime).Seconds;
					Timer timer = Timer.StartNew(waitTime);
					while (!timer.IsFinished(TimeType.RealTime))
					{
						yield return new WaitForEndOfFrame();
					}
				}
				else if (routineHostIdPair.Routine.Current is WaitUntilTrue)
				{
					WaitUntilTrue bckWaitUntilTrue = routineHostIdPair.Routine.Current as WaitUntilTrue;
					// float.MinValue is the no-timeout value set by the one-argument WaitUntilTrue
					// constructor; then no timer is made and only Query ends the wait.
					Timer timer = bckWaitUntilTrue.TimeoutSeconds != float.MinValue ? Timer.StartNew(bckWaitUntilTrue.TimeoutSeconds) : null;

					while (!bckWaitUntilTrue.Query() && !bckWaitUntilTrue.HasTimedOut)
					{
						yield return new WaitForEndOfFrame();

						if (timer != null)
							bckWaitUntilTrue.HasTimedOut = timer.IsFinished(TimeType.RealTime);
					}
				}
				else if (routineHostIdPair.Routine.Current is StartAndWaitForCoroutine)
				{
					//Start coroutine that has requested a wait
					StartAndWaitForCoroutine bckWaitRoutine = (StartAndWaitForCoroutine)routineHostIdPair.Routine.Current;
					// The int HostId is passed as the key, and an int's hash code is its own
					// value, so the nested routine lands on the same host and stops with the outer
					// key.
					StartCoroutine(routineHostIdPair.HostId, bckWaitRoutine.StartThreadType, bckWaitRoutine.WaitRoutine());

					//Wait until routine IsFinished
					while (!bckWaitRoutine.IsFinished)
					{
						yield return new WaitForEndOfFrame();
					}
				}
				else
				{
					// Any other value, such as null, WaitForSeconds or WaitForFixedUpdate, goes to
					// Unity, which waits on it as usual.
					yield return routineHostIdPair.Routine.Current;
				}
			}
		}

		/// <summary>
		/// Runs the enumerator synchronously on the current pool thread, sleeping for waits; values
		/// with no branch here, such as null or WaitForEndOfFrame, cause no wait and the next step
		/// runs at once.
		/// </summary>
		private void HandleBackgroundRoutine(RoutineHostIdPair routineHostIdPair)
		{
			//Follow each IEnumerator yield CustomYieldInstruction as needed to 
			//achieve the same result on a background thread.
			while (routineHostIdPair.Routine.MoveNext())
			{
				object currentCommand = routineHostIdPair.Routine.Current;
				
				if (currentCommand is MoveToForegroundThread)
				{
					lock (_routinesRunningInBackgroundThread)
					{
						// Unregisters this thread first so a later stop for the host no longer
						// flags it; the worker's own removal afterwards finds nothing.
						GetRunningThreadsListForHost(routineHostIdPair.HostId).Remove(Thread.CurrentThread);
					}

					lock (_routinesToMoveToForegroundThread)
					{
						_routinesToMoveToForegroundThread.Add(routineHostIdPair);
					}

					return;
				}
				else if (currentCommand is MoveToBackgroundThread)
				{
				}
				else if (currentCommand is WaitForSeconds)
				{
					// For example, 0.5 seconds becomes Thread.Sleep(500); the int cast truncates,
					// so 0.0009 seconds sleeps 0 ms. A stop request is seen only after the sleep
					// ends.
					int milliseconds = (int)(GetWaitForSecondsValue((WaitForSeconds)currentCommand) * 1000f);
					Thread.Sleep(milliseconds);
				}
				else if (currentCommand is WaitForSecondsRealtime)
				{
					int milliseconds = (int)(((WaitForSecondsRealtime)currentCommand).Seconds * 1000f);
					Thread.Sleep(milliseconds);
				}
				else if (currentCommand is WaitUntilTrue)
				{
					DateTime startTime = DateTime.Now;

					WaitUntilTrue bckWaitUntilTrue = (WaitUntilTrue)currentCommand;
					while (!bckWaitUntilTrue.Query() && !bckWaitUntilTrue.HasTimedOut)
					{
						Thread.Sleep(BACKGROUND_THREAD_QUERY_FREQUENCY);

						if (bckWaitUntilTrue.TimeoutSeconds != float.MinValue)
							bckWaitUntilTrue.HasTimedOut = (DateTime.Now.Subtract(startTime).TotalSeconds > bckWaitUntilTrue.TimeoutSeconds);

						if (BackgroundRoutineStopListContainsThread_ThreadSafe(Thread.CurrentThread))
							return;
					}
				}
				else if (currentCommand is StartAndWaitForCoroutine)
				{
					//Start coroutine that has requested a wait
					StartAndWaitForCoroutine bckWaitRoutine = (StartAndWaitForCoroutine)currentCommand;
					StartCoroutine(routineHostIdPair.HostId, bckWaitRoutine.StartThreadType, bckWaitRoutine.WaitRoutine());

					//Wait until routine IsFinished
					while (!bckWaitRoutine.IsFinished)
					{
						Thread.Sleep(BACKGROUND_THREAD_QUERY_FREQUENCY);

						if (BackgroundRoutineStopListContainsThread_ThreadSafe(Thread.CurrentThread))
							return;
					}
				}

				// Checked after every step so a flagged routine returns before running further
				// code.
				if (BackgroundRoutineStopListContainsThread_ThreadSafe(Thread.CurrentThread))
					return;
			}
		}

		/// <summary>
		/// Collects ids under the running-threads lock, releases it, then takes the stop-list lock,
		/// so the two locks are never held together.
		/// </summary>
		private void BackgroundRoutineStopListAddThreadsForHost_ThreadSafe(int hostId)
		{
			List<int> backgroudThreadIds = new List<int>();

			//Get all running background threads for the given host
			lock (_routinesRunningInBackgroundThread)
			{
				List<Thread> allThreadsForHost = GetRunningThreadsListForHost(hostId);
				foreach (Thread thread in allThreadsForHost)
				{
					backgroudThreadIds.Add(thread.ManagedThreadId);
				}
			}

			//Add the threads to the stoppping list so that we can issue a stop to any running coroutine in background
			if (backgroudThreadIds.Count > 0)
			{
				lock (_backgroundRoutineStopList)
				{
					_backgroundRoutineStopList.AddRange(backgroudThreadIds);
				}
			}
		}

		private void BackgroundRoutineStopListRemoveThread_ThreadSafe(Thread thread)
		{
			lock (_backgroundRoutineStopList)
			{
				_backgroundRoutineStopList.Remove(thread.ManagedThreadId);
			}
		}

		private bool BackgroundRoutineStopListContainsThread_ThreadSafe(Thread thread)
		{
			bool containsThreadId = false;

			lock (_backgroundRoutineStopList)
			{
				containsThreadId = _backgroundRoutineStopList.Contains(thread.ManagedThreadId);
			}

			return containsThreadId;
		}

		/// <summary>
		/// Creates one hidden, persistent host per id on first request, parented under the manager,
		/// so Unity's StopAllCoroutines on it affects only that id's routines.
		/// </summary>
		private MonoBehaviour GetHostForId(int id)
		{
			MonoBehaviour host = null;
			
			if (!_hosts.TryGetValue(id, out host))
			{
				GameObject hostObject = new GameObject(string.Format("Host {0}", id));
				DontDestroyOnLoad(hostObject);
				hostObject.hideFlags = HideFlags.HideAndDontSave;
				hostObject.transform.parent = Instance.transform;
				host = hostObject.AddComponent<CoroutineHost>();
				_hosts.Add(id, host);
			}

			return host;
		}

		/// <summary>
		/// Callers must hold the lock on _routinesRunningInBackgroundThread; an unknown id gets an
		/// empty list that stays in the dictionary.
		/// </summary>
		private List<Thread> GetRunningThreadsListForHost(int hostId)
		{
			List<Thread> currentThreadListForHost = null;

			if (!_routinesRunningInBackgroundThread.TryGetValue(hostId, out currentThreadListForHost))
			{
				currentThreadListForHost = new List<Thread>();
				_routinesRunningInBackgroundThread.Add(hostId, currentThreadListForHost);
			}

			return currentThreadListForHost;
		}

		/// <summary>
		/// Snapshots under the list's own lock, the lock writers take, so no queued item is lost or
		/// handled twice.
		/// </summary>
		private T[] CopyAndClearList_ThreadSafe<T>(List<T> list)
		{
			T[] result = null;

			lock (list)
			{
				result = list.ToArray();
				list.Clear();
			}

			return result;
		}

		/// <summary>
		/// Unity doesn't provide a way to get at "WaitForSeconds" delay because its set on a private field in the C++ portion
		/// of the engine.  This reflects into the WaitForSeconds object to get the seconds.
		/// </summary>
		private static float GetWaitForSecondsValue(WaitForSeconds waitForSeconds)
		{
			try
			{
				Type waitForSecondsType = waitForSeconds.GetType();
				BindingFlags privateFieldFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
				FieldInfo secondsField = waitForSecondsType.GetField("m_Seconds", privateFieldFlags);
				object seconds = secondsField.GetValue(waitForSeconds);

				// The unboxing cast requires the field to hold a float; any other type throws and
				// falls to the catch.
				return (float)seconds;
			}
			catch
			{
				Debug.LogError(string.Format("Unable to decipher the value of WaitForSeconds on a background thread, use WaitForSecondsRealtime instead."));
			}

			//Unable to find "m_Seconds" via reflection so we'll just default to returning a duration of 1 second
			return 1f;
		}
	}

	/// <summary>
	/// WaitUntil.
	/// </summary>
	public class WaitUntilTrue : YieldInstruction
	{
		/// <summary>
		/// Written by CoroutineManager when the timeout elapses; stays false for waits without a
		/// timeout.
		/// </summary>
		public bool HasTimedOut { get; set; }
		public float TimeoutSeconds { get; private set; }
		public float BackgroudThreadQueryEvaluationFrequency { get; private set; }
		public System.Func<bool> Query { get; private set; }

		/// <summary>
		/// float.MinValue marks that no timeout applies.
		/// </summary>
		public WaitUntilTrue(System.Func<bool> query) : this(float.MinValue, query)
		{
		}

		public WaitUntilTrue(float timeoutSeconds, System.Func<bool> query)
		{
			TimeoutSeconds = timeoutSeconds;
			Query = query;
		}
	}

	/// <summary>
	/// WaitForSecondsRealtime -- Waits for a specified number of seconds in real time
	/// </summary>
	public class WaitForSecondsRealtime : YieldInstruction
	{
		public float Seconds { get; private set; }
		
		public WaitForSecondsRealtime(float seconds)
		{
			Seconds = seconds;
		}
	}

	/// <summary>
	/// MoveToBackgroundThread instruction - routine move execution into the Unity
	/// background thread.  Useful if wanting to perform some routine operation in the foreground
	/// and then switch to background without requiring the user to start a second routine.
	/// </summary>
	public class MoveToBackgroundThread : YieldInstruction
	{
	}

	/// <summary>
	/// MoveToForegroundThread instruction for going back to Unity's Main thread.
	/// </summary>
	public class MoveToForegroundThread : YieldInstruction
	{
	}

	/// <summary>
	/// StartAndWaitForCoroutine instruction -- Starts a specified coroutine and waits until
	/// it is finished.  Will run on whatever thread is specifeid in the StartThreadType parameter.
	/// </summary>
	public class StartAndWaitForCoroutine : YieldInstruction 
	{
		private IEnumerator _internalRoutine;
		public bool IsFinished { get; private set; }
		public CoroutineManager.ThreadType StartThreadType { get; private set; }

		/// <summary>
		/// Captures the thread type current at construction, so the inner routine runs on the side
		/// that created the instruction.
		/// </summary>
		public StartAndWaitForCoroutine(IEnumerator routine) : this(CoroutineManager.CurrentThreadType, routine)
		{
		}

		public StartAndWaitForCoroutine(CoroutineManager.ThreadType startThreadType, IEnumerator routine)
		{
			StartThreadType = startThreadType;
			_internalRoutine = routine;
		}

		/// <summary>
		/// Forwards each yielded value so the manager handles nested instructions as it does the
		/// outer ones; IsFinished turns true only when the inner enumerator reaches its end.
		/// </summary>
		public IEnumerator WaitRoutine()
		{
			while (_internalRoutine.MoveNext())
			{
				yield return _internalRoutine.Current;
			}

			IsFinished = true;
		}
	}
}
