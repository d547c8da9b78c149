/*
 * Runs the app's entry assembly as a child dotnet process with a new temporary data folder, so the
 * launch counts as a first launch. The test collects its standard output line by line until the
 * landing screen's analytics line appears, then kills the process. It then checks the recorded
 * screens and their order, the absence of exceptions, and the first-launch flag written to the
 * saved preferences.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// The start program itself, on a first launch (a new data folder): boot sequence, welcome popup, landing screen.
public class ScreenStartTests
{
    [Fact]
    public void TheStartPlaysTheBootSequenceShowsTheFirstLaunchsWelcomeThenTheLandingAndRecordsEachScreen()
    {
        // A fresh folder name per run, so no preferences from an earlier run can be there.
        var data = Path.Combine(Path.GetTempPath(), "lanmero-screens-start-" + Guid.NewGuid().ToString("N"));
        var lines = new List<string>();
        var landed = new ManualResetEventSlim();
        // Uses the host that runs the tests when DOTNET_HOST_PATH is set, otherwise dotnet from
        // the path.
        var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        info.ArgumentList.Add(typeof(Scene).Assembly.Location);
        info.ArgumentList.Add(data);
        using (var start = Process.Start(info))
        {
            start.OutputDataReceived += (sender, e) =>
            {
                // Output events arrive on another thread, so the list is locked. A null line marks
                // the end of the stream and is stored as empty.
                lock (lines)
                    lines.Add(e.Data ?? string.Empty);
                if (e.Data != null && e.Data.Contains("\"screen\":\"landingScreenPrefab\""))
                    landed.Set();
            };
            start.BeginOutputReadLine();
            // The wait result is only asserted after the kill, so the process is stopped even on a
            // timeout, and the whole log becomes the failure message.
            bool ok = landed.Wait(TimeSpan.FromSeconds(30));
            // The landing screen's first second: its dancer card starts.
            Thread.Sleep(TimeSpan.FromSeconds(1));
            start.Kill();
            start.WaitForExit();
            Assert.True(ok, string.Join("\n", lines));
        }

        string[] log;
        lock (lines)
            log = lines.ToArray();
        // Pulls the screen name and its running number out of each analytics screen line.
        var screens = log.Select(line => Regex.Match(line, "\\[Analytics\\] screen.name .*\"screen\":\"(\\w+)\",\"screenNb\":(\\d+)"))
            .Where(m => m.Success).Select(m => m.Groups[1].Value + " " + m.Groups[2].Value).ToArray();
        Assert.Equal(new[] { "bootSequencePrefab 1", "landingScreenPrefab 2" }, screens);
        Assert.DoesNotContain(log, line => line.Contains("Exception"));
        Assert.True(Array.FindIndex(log, l => l.Contains("VideoPlayer: playback finished")) < Array.FindIndex(log, l => l.Contains("landingScreenPrefab")));
        // The welcome popup's branch marks the launch, right after showing it.
        Assert.Contains("\"NotAFirstLaunch\":1", File.ReadAllText(Path.Combine(data, "PlayerPrefs.json")));
        // Removes the temporary data folder with everything in it.
        Directory.Delete(data, true);
    }
}
