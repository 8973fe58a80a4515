// The start: plays Unity's part (scene table, frame loop paced to the clock) and starts the stand-ins.
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace Syrevia.Host
{
    public static class Program
    {
        public static void Main()
        {
            World.Start();
            Scenes.Register();
            SceneManager.LoadScene("Login");

            bool closed = false;
            // Standard input is read until it closes (ReadLine returns null), then the frame loop
            // ends; the thread is background so it never keeps the process alive.
            new Thread(() => { while (Console.In.ReadLine() != null) { } closed = true; }) { IsBackground = true }.Start();
            Stopwatch clock = Stopwatch.StartNew();
            string scene = null;
            for (long frame = 1; !closed; frame++)
            {
                Engine.Frame();
                // The name is printed only when the active scene changes; scene starts null, so
                // the first frame always prints it.
                if (scene != Engine.ActiveScene) Console.WriteLine("Scene: " + (scene = Engine.ActiveScene));
                // Each frame waits until its own deadline from the start, so lateness never builds
                // up: with a FrameTime of 0.02, frame 3 targets 60 ms, and at 45 ms elapsed it
                // sleeps 15; when behind, it skips sleeping.
                int wait = (int)(frame * Engine.FrameTime * 1000 - clock.ElapsedMilliseconds);
                if (wait > 0) Thread.Sleep(wait);
            }
            World.Server.Stop();
            World.Web.Stop();
        }
    }
}
