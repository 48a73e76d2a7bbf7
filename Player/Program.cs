using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The start of the game: in place of the engine's player it builds the scenes, opens the front
/// end and runs the frames that the typed commands ask for, printing the game's log as it comes.
/// </summary>
public static class Program
{
  public static int Main(string[] args)
  {
    string data = Environment.GetEnvironmentVariable("PLAYER_DATA") ?? Path.Combine(AppContext.BaseDirectory, "save");
    Host.Printed += Console.WriteLine;
    Session session = new Session(data, Environment.TickCount);
    string line;
    while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
    {
      foreach (string output in session.Execute(line))
      {
        Console.WriteLine(output);
      }
    }
    return 0;
  }
}
