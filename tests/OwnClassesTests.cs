/*
 * Checks promise callbacks that run on later player-loop frames, where a rejection skips Then to
 * reach Fail and Finally and halts a sequential run. It also checks the discovery merge, which
 * keeps one console per IP.
 */
using System.Collections.Generic;
using LanmeRo.ConsoleConnection;
using LanmeRo.Models;
using UnityEngine;
using uPromise;
using Xunit;

// The rules of the missing classes that the jobs rest on: the promise chain the services run on, and discovery's merge.
public class OwnClassesTests
{
    [Fact]
    public void PromiseChainRunsInOrderOnTheLoopAndAFailureSkipsToFailAndFinally()
    {
        var log = new List<string>();
        var first = new Deferred<int>();
        first.Promise
            .Then(value => { log.Add("then " + value); var next = new Deferred<string>(); next.Resolve("b"); return next.Promise; })
            .Then(value => log.Add("then " + value))
            .Fail(() => log.Add("fail"));
        first.Resolve(1);
        // Resolve only queues the callbacks; none has run before PlayerLoop runs a frame.
        Assert.Empty(log);

        var failing = new Deferred();
        failing.Reject();
        failing.Promise.Then(() => log.Add("skipped")).Fail(() => log.Add("failed")).Finally(() => log.Add("finally"));
        // Step 1 returns the rejected promise, so AllSequentially stops there and never calls step
        // 2.
        Promise.AllSequentially(() => { log.Add("step 1"); return failing.Promise; }, () => { log.Add("step 2"); return first.Promise; })
            .Fail(() => log.Add("all failed"));

        PlayerLoop.Run(() => log.Contains("all failed") && log.Contains("finally") && log.Contains("then b"), 5f);
        // One more frame lets any callback still pending log before the negative checks below.
        PlayerLoop.RunFrame();

        Assert.True(log.IndexOf("then 1") < log.IndexOf("then b"));
        Assert.True(log.IndexOf("failed") < log.IndexOf("finally"));
        Assert.Contains("step 1", log);
        Assert.DoesNotContain("step 2", log);
        Assert.DoesNotContain("skipped", log);
        // DoesNotContain matches whole entries, so "failed" and "all failed" do not match "fail".
        // Nothing rejected the first chain, so its Fail stays silent.
        Assert.DoesNotContain("fail", log);
    }

    [Fact]
    public void DiscoveryMergeKeepsEachConsoleOnceAndTheFirstAgentsEntry()
    {
        var jd = new ConsoleServer { IP = "10.0.0.2", Name = "Den", Protocol = "v1" };
        var glass = new ConsoleServer { IP = "10.0.0.2", Name = "Xbox" };
        var other = new ConsoleServer { IP = "10.0.0.3", Name = "Other" };

        var merged = ConsoleDiscoveringManager.MergeConsoles(new List<List<ConsoleServer>> { new List<ConsoleServer> { jd }, new List<ConsoleServer> { glass, other }, new List<ConsoleServer>() });

        // glass repeats jd's IP in a later list and is dropped; the empty list adds nothing.
        Assert.Equal(new[] { jd, other }, merged);
    }
}
