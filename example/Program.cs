/*
 * Runs one import and prints the resulting scene. It removes the --vr and --picker flags wherever
 * they stand, builds scene 0, runs one frame, and gives the importer the input that the remaining
 * arguments name. It then runs frames until no coroutine is left and prints Scene0.Describe().
 * With --cancel it cancels after two frames and reports whether CADDecorImporter.instance changed.
 * Any other argument shape prints the usage line and returns 2.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.XR;

public static class Program
{
    const string usage = "usage: [--vr] [--picker] (FILE.cpv | --example | --bytes FILE.cpv | --cancel FILE.cpv)";

    public static int Main(string[] args)
    {
        List<string> a = args.ToList();
        if (a.Remove("--vr"))
        {
            XRDevice.isPresent = true;
            XRSettings.isDeviceActive = true;
            XRDevice.model = "Stand-in headset";
        }
        Scene0.colorPickerActive = a.Remove("--picker");
        Scene0.Load();
        EngineLoop.Frame();
        CADDecorImporter importer = CADDecorImporter.instance;

        if (a.Count == 1 && a[0] == "--example")
        {
            importer.StartLoading();
        }
        else if (a.Count == 2 && a[0] == "--bytes")
        {
            importer.LoadLocal(File.ReadAllBytes(a[1]));
        }
        else if (a.Count == 2 && a[0] == "--cancel")
        {
            importer.LoadDroppedFile(a[1]);
            // The drop's frame, then the build's first frame.
            EngineLoop.Frame();
            EngineLoop.Frame();
            importer.CancelLoading();
            Console.WriteLine("Cancelled: " + (CADDecorImporter.instance != importer ? "scene 0 built anew" : "scene 0 kept"));
        }
        else if (a.Count == 1 && !a[0].StartsWith("--"))
        {
            importer.LoadDroppedFile(Path.GetFullPath(a[0]));
        }
        else
        {
            Console.Error.WriteLine(usage);
            return 2;
        }
        Scene0.Run();
        Console.Write(Scene0.Describe());
        return 0;
    }
}
