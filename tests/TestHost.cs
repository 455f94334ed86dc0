using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts as a first start of the game: an empty scene, no saved preferences (in a file
/// of its own), a fresh save state, and plays Unity's part through Engine.
/// </summary>
public abstract class TestHost : IDisposable
{
    protected readonly string m_prefsFile = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".json");

    protected TestHost()
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", m_prefsFile);
        Engine.Reset();
        Restart();
        CheatManager.Clear();
    }

    /// <summary>Forgets what is in memory and reads the saved preferences again, as a new start does.</summary>
    protected static void Restart()
    {
        PlayerPrefs.Reload();
        SavedGameState.Load();
        AudioManager.LoadSettings();
    }

    /// <summary>Runs frames until the condition holds (for web replies), at most for the given seconds.</summary>
    protected static void StepUntil(Func<bool> condition, double seconds = 10)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!condition() && DateTime.Now < end)
        {
            Engine.Step();
            System.Threading.Thread.Sleep(5);
        }
    }

    /// <summary>A small web server on this machine that answers every request with the same body.</summary>
    protected static HttpListener Serve(byte[] body, out string url)
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    HttpListenerResponse response = listener.GetContext().Response;
                    response.ContentLength64 = body.Length;
                    response.OutputStream.Write(body, 0, body.Length);
                    response.Close();
                }
            }
            catch (Exception)
            {
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    public virtual void Dispose()
    {
        Engine.Reset();
        File.Delete(m_prefsFile);
    }
}
