// Does the engine's part in a terminal: loads the scene, runs about 30 frames a second in real
// time, feeds the console's keys to Input and draws the canvas as a character grid. Escape ends it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    // The 1920 x 1080 canvas, its origin at the centre, in cells of 20 x 40 units.
    const int Columns = 96, Rows = 27;
    // Terminals send no key-up: a key counts as held this long after each press or repeat.
    const float HoldSeconds = 0.1f;

    static readonly Dictionary<ConsoleKey, KeyCode> keys = new Dictionary<ConsoleKey, KeyCode>
    {
        { ConsoleKey.UpArrow, KeyCode.UpArrow }, { ConsoleKey.DownArrow, KeyCode.DownArrow },
        { ConsoleKey.LeftArrow, KeyCode.LeftArrow }, { ConsoleKey.RightArrow, KeyCode.RightArrow },
        { ConsoleKey.Enter, KeyCode.Return }, { ConsoleKey.Backspace, KeyCode.Backspace },
        { ConsoleKey.Spacebar, KeyCode.Space }, { ConsoleKey.Escape, KeyCode.Escape },
    };

    public static void Main()
    {
        bool running = true;
        Application.quitting += () => running = false;
        SceneManager.Register(GameScene.Name, GameScene.Build);
        SceneManager.LoadScene(GameScene.Name);
        Engine.Step(0);
        Console.CursorVisible = false;
        Console.Clear();
        Stopwatch clock = Stopwatch.StartNew();
        double last = 0;
        while (running)
        {
            ReadKeys(CurrentGame());
            double now = clock.Elapsed.TotalSeconds;
            Engine.Step((float)(now - last));
            last = now;
            Draw(CurrentGame());
            Thread.Sleep(33);
        }
        Console.CursorVisible = true;
    }

    static Game CurrentGame()
    {
        return SceneManager.GetActiveScene().GetRootGameObjects().Select(o => o.GetComponent<Game>()).First(g => g != null);
    }

    static void ReadKeys(Game game)
    {
        while (Console.KeyAvailable)
        {
            ConsoleKeyInfo key = Console.ReadKey(true);
            if (keys.TryGetValue(key.Key, out KeyCode code))
            {
                Input.Press(code, HoldSeconds);
            }
            else if (char.IsLetterOrDigit(key.KeyChar))
            {
                Input.Type(key.KeyChar.ToString());
            }
            // T presses the credits' Twitter button.
            if (char.ToLower(key.KeyChar) == 't' && game.wonCredits.activeSelf)
            {
                game.Twitter();
            }
        }
    }

    static void Draw(Game game)
    {
        char[][] grid = Enumerable.Range(0, Rows).Select(row => new string(' ', Columns).ToCharArray()).ToArray();
        foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
        {
            Draw(root.transform, grid);
        }
        StringBuilder screen = new StringBuilder();
        foreach (char[] row in grid)
        {
            screen.Append(row).Append('\n');
        }
        List<AudioClip> played = game.audioSource.played;
        screen.Append(Line("Last sounds: " + string.Join(", ", played.Skip(played.Count - 6).Select(clip => clip.name))));
        screen.Append(Line("Opened: " + Application.openedURL));
        Console.SetCursorPosition(0, 0);
        Console.Write(screen);
    }

    static string Line(string text)
    {
        return text.PadRight(Columns).Substring(0, Columns) + "\n";
    }

    // An active Image is a block of '#' over the cells its rect touches; an enabled text is
    // written from its rect's top-left corner. Children are drawn over their parent.
    static void Draw(Transform transform, char[][] grid)
    {
        if (!(transform is RectTransform rect) || !transform.gameObject.activeSelf)
        {
            return;
        }
        Vector3[] corners = new Vector3[4];
        rect.GetWorldCorners(corners);
        if (transform.gameObject.GetComponent<Image>() != null)
        {
            for (int row = RowOf(corners[2].y); row < Math.Ceiling((540 - corners[0].y) / 40); row++)
            {
                for (int column = ColumnOf(corners[0].x); column < Math.Ceiling((corners[2].x + 960) / 20); column++)
                {
                    Put(grid, row, column, '#');
                }
            }
        }
        TextMeshProUGUI text = transform.gameObject.GetComponent<TextMeshProUGUI>();
        if (text != null && text.enabled)
        {
            string[] lines = text.text.Split('\n');
            for (int line = 0; line < lines.Length; line++)
            {
                for (int i = 0; i < lines[line].Length; i++)
                {
                    Put(grid, RowOf(corners[1].y) + line, ColumnOf(corners[1].x) + i, lines[line][i]);
                }
            }
        }
        foreach (Transform child in transform)
        {
            Draw(child, grid);
        }
    }

    static int RowOf(float y)
    {
        return (int)Math.Floor((540 - y) / 40);
    }

    static int ColumnOf(float x)
    {
        return (int)Math.Floor((x + 960) / 20);
    }

    static void Put(char[][] grid, int row, int column, char c)
    {
        if (row >= 0 && row < Rows && column >= 0 && column < Columns)
        {
            grid[row][column] = c;
        }
    }
}
