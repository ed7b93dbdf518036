using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the game as the example joins it, in a fresh data folder, and keeps what it prints.
public sealed class Game : IDisposable
{
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "stack-test-" + Guid.NewGuid());
    readonly StringWriter log = new StringWriter();
    readonly TextWriter console = Console.Out;

    public Game(bool launch = true)
    {
        Directory.CreateDirectory(Folder);
        Console.SetOut(log);
        if (launch) Launch();
    }

    public void Launch() => Example.Launch(Folder);
    public void Do(params string[] lines) { foreach (string line in lines) Example.Do(line); }
    public string Log => log.ToString();
    public int Count(string text) => Log.Split('\n').Count(line => line.Contains(text));
    public GameController Controller => GameObject.Find("GameController").GetComponent<GameController>();
    public T Find<T>(string name) where T : class => GameObject.Find(name)?.GetComponent<T>();
    public string Read(string file) => File.ReadAllText(Path.Combine(Folder, file));
    public void Write(string file, string text) => File.WriteAllText(Path.Combine(Folder, file), text);

    // Play, the how-to when it shows, and the level's rise.
    public void StartRound()
    {
        Do("Play");
        if (Find<Button>("HowTo") != null) Do("HowTo");
        Do("wait 3.1");
    }

    // Shows the ghost at a spot and taps Plant.
    public void PlantAt(float x, float y)
    {
        GameObject ghost = Controller.ghostBlock;
        ghost.transform.position = new Vector3(x, y, 0);
        ghost.SetActive(true);
        Do("Plant");
    }

    public void Spin(float speed) => Controller.Stack.GetComponent<Rigidbody>().angularVelocity = new Vector3(0, speed, 0);

    public void Dispose()
    {
        Console.SetOut(console);
        Directory.Delete(Folder, true);
    }
}
