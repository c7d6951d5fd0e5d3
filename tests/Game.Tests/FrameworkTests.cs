// The framework the rest of the game leans on: delayed and threaded calls, logging (the settings store's crypto and zlib
// are BootTests.SettingsStore_'s, through the game's own save and a restart).
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;
using ZensaLor;

public class FrameworkTests : GameTest
{
    [Fact]
    public void DelayedAndConditionalCalls_RunOnTheMainThreadAtTheRightGameTime()
    {
        OnMain(() =>
        {
            // The delayed, next-frame and conditional calls below are all scheduled on this one
            // object.
            object key = new object();
            Thread main = Thread.CurrentThread;
            float delayedAt = -1f;
            int nextFrameAt = -1, whenTrueAt = -1;
            bool flag = false, timedOut = false, neverCalled = true;

            key.CallDelayed(1f, () => delayedAt = Time.time);
            key.CallNextFrame(() => nextFrameAt = Time.frameCount);
            key.CallWhenTrue(() => flag, () => whenTrueAt = Time.frameCount);
            key.CallWhenTrue(() => false, 0.05f, () => neverCalled = false, () => timedOut = true); // timeout in real time
            int start = Time.frameCount;

            // The next-frame call fires on the first of these three frames, at start + 1. The
            // one-second delay has not yet passed in game time, so delayedAt stays -1.
            Engine.RunFrames(3);
            Assert.Equal(start + 1, nextFrameAt);
            Assert.Equal(-1f, delayedAt);
            flag = true;
            // This frame is taken before the condition can first be seen as true, so the call is
            // expected within two frames of it.
            int flagAt = Time.frameCount;
            Engine.RunSeconds(1.2f);
            // The timeout is measured on the real clock, so frames are stepped with 5 ms sleeps
            // between them, up to 100 times, until it fires.
            for (int i = 0; i < 100 && !timedOut; i++) { Thread.Sleep(5); Engine.Step(); }

            // A 1 s delay lands on the first frame at or past it, so a little late is allowed.
            Assert.InRange(delayedAt, 1f, 1.1f);
            Assert.InRange(whenTrueAt, flagAt, flagAt + 2);
            Assert.True(timedOut);
            Assert.True(neverCalled);
            Assert.Same(main, Thread.CurrentThread);
        });
    }

    [Fact]
    public void CallInBackground_RunsOnAPoolThread_AndCallInForegroundReturnsToTheMainThread()
    {
        OnMain(() =>
        {
            Thread main = Thread.CurrentThread;
            Thread background = null, foreground = null;
            ActionUtils.CallInBackground(() =>
            {
                background = Thread.CurrentThread;
                ActionUtils.CallInForeground(() => foreground = Thread.CurrentThread);
            });
            // The foreground call is expected to run during one of these frame steps. Polling
            // stops once it has, or after 200 steps.
            for (int i = 0; i < 200 && foreground == null; i++)
            {
                Engine.Step();
                Thread.Sleep(5);
            }

            Assert.NotNull(background);
            Assert.NotSame(main, background);
            Assert.Same(main, foreground);
        });
    }

    [Fact]
    public void Log_PrintsClassNameAndMessage_AndListedClassesKeepOnlyTheirErrors()
    {
        string output = Logged(() => OnMain(() =>
        {
            // Only the type counts here. TapInput is a listed class, so its warnings are dropped
            // and its errors kept.
            object listed = RuntimeHelpers.GetUninitializedObject(typeof(TapInput));
            Log.Warning(new Caller(), "plain warning");
            Log.Error(listed, "listed error");
            Log.Warning(listed, "listed warning");
        }));

        Assert.Contains("W/Unity: Caller: plain warning", output);
        Assert.Contains("E/Unity: TapInput: listed error", output);
        Assert.DoesNotContain("listed warning", output);
    }

    /// <summary>
    /// An unlisted class, so its warning is printed.
    /// </summary>
    class Caller { }
}
