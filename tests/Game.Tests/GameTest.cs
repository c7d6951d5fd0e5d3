// Test base: each test gets a fresh engine stand-in (scene, Time, PlayerPrefs in a temp GAME_DATA_PATH) and runs on one
// dedicated foreground thread, the game's "main thread" (CoroutineManager refuses thread-pool threads).
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using UnityEngine;
using Xunit;
using ZensaLor;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest
{
    static readonly BlockingQueue Main = new BlockingQueue();

    protected GameTest()
    {
        string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(data);
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", data);
        if (Environment.GetEnvironmentVariable("GAME_RESOURCES_PATH") == null)
            Environment.SetEnvironmentVariable("GAME_RESOURCES_PATH", Path.Combine(RepoRoot(), "002_Assets", "Resources"));
        OnMain(() =>
        {
            Engine.Reset();
            // a new process starts without the CoroutineManager host that the reset scene took with it
            ResetStatics(typeof(CoroutineManager), "_instance", "_hasInstance", "_hasInstanceBeenDestroyed", "_hosts",
                "_routinesToMoveToBackgroundThread", "_routinesToMoveToForegroundThread", "_routinesToStartInForegroundThread");
        });
    }

    // Sets the named static fields back to a new process's state: collections emptied, the rest to their default value.
    protected static void ResetStatics(Type type, params string[] names)
    {
        foreach (string name in names)
        {
            FieldInfo field = type.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            System.Collections.IList list = field.GetValue(null) as System.Collections.IList;
            System.Collections.IDictionary dictionary = field.GetValue(null) as System.Collections.IDictionary;
            if (list != null) lock (list) list.Clear();
            else if (dictionary != null) lock (dictionary) dictionary.Clear();
            else field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
        }
    }

    protected static string RepoRoot([CallerFilePath] string file = "")
    {
        return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", ".."));
    }

    // Runs the action on the main thread and rethrows what it threw.
    protected static void OnMain(Action action)
    {
        Exception error = null;
        using (ManualResetEventSlim done = new ManualResetEventSlim())
        {
            Main.Add(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
            done.Wait();
        }
        if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
    }

    sealed class BlockingQueue
    {
        readonly System.Collections.Concurrent.BlockingCollection<Action> _items = new System.Collections.Concurrent.BlockingCollection<Action>();

        public BlockingQueue()
        {
            // background while idle so that it never holds the test host open; foreground while it runs game code
            Thread thread = new Thread(() =>
            {
                foreach (Action a in _items.GetConsumingEnumerable())
                {
                    Thread.CurrentThread.IsBackground = false;
                    a();
                    Thread.CurrentThread.IsBackground = true;
                }
            });
            thread.IsBackground = true;
            thread.Name = "Main";
            thread.Start();
        }

        public void Add(Action action) { _items.Add(action); }
    }
}
