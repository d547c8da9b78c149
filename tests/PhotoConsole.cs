using System;
using System.IO;
using LanmeRo;
using LanmeRo.ConsoleConnection;
using LanmeRo.Models;
using LanmeRo.Network;
using UnityEngine;
using Xunit;

// The console stand-in for the photo tests, connected as the manual-IP screen connects; disposing disconnects and stops it.
public sealed class PhotoConsole : IDisposable
{
    public readonly ConsoleStandIn StandIn;
    private readonly StringWriter _log = new StringWriter();
    private readonly TextWriter _out = Console.Out;

    public PhotoConsole(string messages = "", bool connect = true)
    {
        PhotoBoothTests.SceneAfterBoot();
        StandIn = ConsoleStandIn.Start(new ConsoleStandIn.Options { Data = "{\"messages\":[" + messages + "]}" });
        Console.SetOut(TextWriter.Synchronized(_log));
        if (!connect)
            return;
        try
        {
            // What the help screen's manual-IP button records, then the manual-IP screen's connect.
            Statistics.LaunchWizardSession("HelpManualIPButton");
            ConnectionManager.Instance.ConnectManually(ConsoleServer.ConsoleType.PS4, 2017, "127.0.0.1");
            Assert.True(PlayerLoop.Run(() => WSManagerScript.Instance.connectionState == WSManagerScript.ConnectionState.Connected, 15));
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    // What the app logged meanwhile.
    public string Log { get { return _log.ToString(); } }

    public void Dispose()
    {
        try
        {
            if (WSManagerScript.Instance.connectionState == WSManagerScript.ConnectionState.Connected)
                WSManagerScript.Instance.Disconnect();
            Assert.True(PlayerLoop.Run(() => WSManagerScript.Instance.connectionState == WSManagerScript.ConnectionState.Disconnected, 10));
        }
        finally
        {
            StandIn.Dispose();
            Console.SetOut(_out);
            _out.Write(Log);
        }
    }
}
