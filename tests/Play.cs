using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using System.Runtime.Loader;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts BepInEx and the game the way the example does, in a folder of its own, with a copy of
/// the plug-in of its own, as a new game start would have.
/// </summary>
public abstract class Play
{
    protected static readonly List<string> Log = new List<string>();
    private static Assembly Plugin;
    protected string ConfigPath;

    static Play()
    {
        ManualLogSource.Written += Log.Add;
    }

    protected void Start(string cfg = null, string lang = "en")
    {
        Engine.Reset();
        Log.Clear();
        var root = Path.Combine(Path.GetTempPath(), "gk2fd-tests", Guid.NewGuid().ToString("N"));
        ConfigPath = Path.Combine(root, "BepInEx", "config", "gk2.fasterdoors.cfg");
        if (cfg != null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.WriteAllText(ConfigPath, cfg);
        }
        Chainloader.LoadAssembly = Load;
        Host.Start(lang, root);
    }

    // Harmony tells patch methods apart by their module's id, so each copy gets an id of its own.
    private static Assembly Load(string path)
    {
        if (Path.GetFileName(path) != "GK2FasterDoors.dll")
        {
            return Assembly.LoadFrom(path);
        }
        var bytes = File.ReadAllBytes(path);
        using (var pe = new PEReader(new MemoryStream(bytes)))
        {
            var md = pe.GetMetadataReader();
            var mvid = pe.PEHeaders.MetadataStartOffset + md.GetHeapMetadataOffset(HeapIndex.Guid) + (MetadataTokens.GetHeapOffset(md.GetModuleDefinition().Mvid) - 1) * 16;
            Guid.NewGuid().ToByteArray().CopyTo(bytes, mvid);
        }
        return Plugin = new AssemblyLoadContext(null).LoadFromStream(new MemoryStream(bytes));
    }

    protected static void Do(params string[] commands)
    {
        foreach (var command in commands)
        {
            Host.Do(command);
        }
    }

    protected string Cfg => File.ReadAllText(ConfigPath);
    protected static string LastDoor => Log.Last(l => l.Contains("] door: "));
    protected static List<string> Game => MainGame.Events;
    protected static PlayerController Player => MainGame.PlayerController;

    protected static Wgo Door(string id)
    {
        return MainGame.Instance.Doors[id];
    }

    /// <summary>E at the door at once, with no walk up to it first.</summary>
    protected static void PressE(string door)
    {
        Player.PlayerInteractionComponent.WgoUnderInteraction = Door(door);
        Engine.Press(KeyCode.E);
        Do("frames 1");
    }

    protected static int Count(string part)
    {
        return Log.Count(l => l.Contains(part));
    }

    /// <summary>Calls a static member of the plug-in's own classes, in this start's copy.</summary>
    protected static object Call(string type, string method, params object[] args)
    {
        return Plugin.GetType("GK2FasterDoors." + type)
            .GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
            .Invoke(null, args);
    }
}
