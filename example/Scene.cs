// Builds the game's scene in code, as Unity would load it from the scene file: a 1920 x 1080
// canvas with its origin at the centre and y up, the objects that Game's fields point to, plain
// texts, blank clips and blank images.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class GameScene
{
    public const string Name = "Game";

    /// <summary>
    /// Run by SceneManager.LoadPending, which calls Engine.Awake only after this returns, so every
    /// Game field set here is in place before Game's Awake, Start or Update runs.
    /// </summary>
    public static void Build()
    {
        // The camera and Game objects keep plain Transforms, so Program's Draw returns at them and
        // draws nothing.
        BlitTest blitTest = new GameObject("Main Camera").AddComponent<BlitTest>();
        Game game = new GameObject("Game").AddComponent<Game>();
        game.blitTest = blitTest;
        // Program's status line lists only clips played through this source; those played through
        // computerTypingSound never show there.
        game.audioSource = game.gameObject.AddComponent<AudioSource>();
        game.computerTypingSound = game.gameObject.AddComponent<AudioSource>();
        game.typingSounds = new[] { Clip("key 1"), Clip("key 2"), Clip("key 3") };
        game.errorSound = Clip("error");
        game.goodSound = Clip("good");
        game.shurtdownSoundEffect = Clip("shutdown");
        game.startCountDown = 60;

        // With no parent and position (0, 0), the canvas spans (-960, -540) to (960, 540), which
        // is where Program's 960 and 540 offsets come from.
        Transform canvas = Ui("Canvas", null, 0, 0, 1920, 1080);
        // A zero size costs the children nothing: with centred anchors a child's size is its own
        // sizeDelta. The stretched bars do need a sized parent, and they hang from the canvas.
        game.gameRoot = Ui("Game UI", canvas, 0, 0, 0, 0).gameObject;
        Transform ui = game.gameRoot.transform;
        // A zero-size text starts at its position, so (660, 520) lands in column floor(1620 / 20)
        // = 81, row floor(20 / 40) = 0, the top right; the controls text at (-900, -500) lands in
        // column 3, row 26, the last row.
        game.countDownText = Text("Count Down", ui, 660, 520, "");
        game.controlsText = Text("Controls", ui, -900, -500, "");

        // Each screen hangs from one zero-size group; making its object inactive hides the whole
        // screen, because Program's Draw returns at an inactive object before its children.
        Transform intro = Group("Intro", ui, out game.introRoot);
        game.introText3 = Text("Window Title", intro, -800, 400, "Document - unsaved").gameObject;
        game.introText5 = Text("Typing", intro, -800, 320, "Just one more page and the report is done.");
        game.introText1 = Text("Update Title", intro, -800, 160, "");
        game.introText2 = Text("Update Text", intro, -800, 80, "");

        Transform whatAboutNo = Group("What About No", ui, out game.whatAboutNoRoot);
        game.whatAboutNoText1 = Text("Question", whatAboutNo, -800, 200, "The update is ready. Choose an option:");
        game.whatAboutNoText2 = Text("Options", whatAboutNo, -800, 120, "*>Restart now (lose unsaved data)\n* Stop automatic update");
        game.whatAboutNoControls = "Up/Down: select  Return: confirm";

        Transform task1 = Group("Task 1", ui, out game.task1Root);
        game.task1Text1 = Text("Title", task1, -800, 240, "Stopping the update needs the admin password.");
        game.task1Text2 = Text("Hint", task1, -800, 160, "Hint: the password is toolkit");
        game.task1InputText = Text("Input", task1, -800, 40, "_");
        game.task1Controls = "Letters/digits: type  Backspace: delete  Return: confirm";

        Transform task2 = Group("Task 2", ui, out game.task2Root);
        game.task2Text1 = Text("Title", task2, -800, 240, "Prove you are human: add the digits.");
        game.task2Text2 = Text("Sum", task2, -800, 160, "");
        game.task2InputText = Text("Input", task2, -800, 80, "");
        game.task2Controls = "Digits: type the sum  Backspace: delete  Return: confirm";

        Transform task3 = Group("Task 3", ui, out game.task3Root);
        game.task3Controls = "Space: launch  Up/Down: steer to the target";
        // A sized text starts at (x - width / 2, y + height / 2): the arrow's (-840, 10) gives
        // column 6, row 13.
        game.task3Arrow = Text("Arrow", task3, -800, 0, "--->", 80, 20).rectTransform;
        // Corners (770, -100) and (830, 100) make a '#' block over rows 11 to 15 and columns 86 to
        // 89.
        game.task3Target = Box("Target", task3, 800, 0, 60, 200).rectTransform;
        game.task3ArrowSpeed = 600;
        game.task3ArrowUpDownSpeed = 400;
        // Each group puts a bird on the arrow's straight line to the target and leaves a way round.
        float[][] birdGroups = { new float[] { 0, 0 }, new float[] { -200, 0, 200, 0 }, new float[] { -200, 0, 0, 80, 200, 0 } };
        game.task3Birds = new GameObject[birdGroups.Length];
        for (int group = 0; group < birdGroups.Length; group++)
        {
            Transform birds = Group("Birds " + group, task3, out game.task3Birds[group]);
            // Each group's array holds x, y pairs, hence the step of two.
            for (int i = 0; i < birdGroups[group].Length; i += 2)
            {
                // A bird at (0, 0) starts at (-30, 20), which falls in row 13, the arrow's row.
                Text("Bird", birds, birdGroups[group][i], birdGroups[group][i + 1], "\\v/", 60, 40);
            }
        }

        Transform task4 = Group("Task 4", ui, out game.task4Root);
        game.task4Controls = "Left/Right: move  Up: fire  Shoot every ship";
        // A transform's position is its parent's plus its own, so moving Ships moves all eight
        // ships together.
        game.task4ShipsRoot = Ui("Ships", task4, 0, 0, 0, 0);
        game.task4Ships = new List<TextMeshProUGUI>();
        foreach (float y in new float[] { 100, 0 })
        {
            foreach (float x in new float[] { -300, -100, 100, 300 })
            {
                // Added row by row, the y = 100 row first, left to right: indices 0 to 3 are the
                // upper row, 4 to 7 the lower.
                game.task4Ships.Add(Text("Ship", game.task4ShipsRoot, x, y, "{&&}\n \\/", 100, 60));
            }
        }
        game.task4ShipMoveDownSpeed = 15;
        // Centred at y = -350 and 10 high, it fills only row 22, across all 96 columns.
        game.task4PlayerKillLine = Box("Kill Line", task4, 0, -350, 1920, 10).rectTransform;
        game.task4Player = Text("Player", task4, 0, -450, "/^\\", 60, 40).rectTransform;
        game.task4PlayerMoveSpeed = 800;
        // Drawn after the player, the bullet's block over rows 24 to 25 and columns 47 to 48
        // covers part of the player's text while both are active.
        game.task4Bullet = Box("Bullet", task4, 0, -450, 10, 30).rectTransform;
        game.task4LaserMoveSpeed = 1500;

        Transform task5 = Group("Task 5", ui, out game.task5Root);
        game.task5Text1 = Text("Title", task5, -800, 240, "Stopping the update...");
        game.task5Text4 = Text("Error", task5, -800, 160, "Error: the update can't be stopped from here.");
        game.task5Text3 = Text("Question", task5, -800, 80, "What now?");
        game.task5Text2 = Text("Options", task5, -800, 0, "*>Restart now (lose unsaved data)\n* Manually stop update");
        game.task5Controls = "Up/Down: select  Return: confirm";

        Transform task6 = Group("Task 6", ui, out game.task6Root);
        game.task6Text1 = Text("Title", task6, -800, 440, "Processes: end the update");
        game.task6Text2 = Text("List", task6, -800, 380, "* System\n* Desktop\n* Clock\n* Sound\n* Network\n* Printing\n* Search index\n* Word processor\n* File sync\n* Virus scanner\n* Music player\n* Backup\n* Update service\n* Mail");
        game.task6Controls = "Up/Down: select  Return: end the selected process";
        // All four sit at (300, 0), column 63, row 13; where several are active, the later sibling
        // overwrites the earlier.
        game.task6KillTask1 = Text("End Task", task6, 300, 0, "[ End task ]").gameObject;
        game.task6KillTask2 = Text("Ending 1", task6, 300, 0, "Ending task.").gameObject;
        game.task6KillTask3 = Text("Ending 2", task6, 300, 0, "Ending task...").gameObject;
        game.task6KillTask4 = Text("Ended", task6, 300, 0, "Task ended.").gameObject;

        Transform won = Group("Won", ui, out game.wonRoot);
        game.wonText1 = Text("Won Text", won, -800, 80, "Update stopped. The report is safe!");
        // Credits hang from the canvas, not Game UI, so turning off gameRoot leaves them drawn.
        Transform credits = Group("Credits", canvas, out game.wonCredits);
        Text("Credits Text", credits, -800, 200, "Thanks for playing!\nA game by Sample Studio\n\nSpace: play again");
        Text("Twitter Button", credits, -800, -40, "[T] Sample Studio on Twitter");

        // Stretched across x, each bar is 1920 wide with zero height, so it draws no rows until
        // sizeDelta.y grows; a top bar 160 high is centred on y = 540 and fills rows 0 and 1.
        game.shutdownImageTop = Bar("Shutdown Top", canvas, 540, 1);
        game.shutdownImageBot = Bar("Shutdown Bottom", canvas, -540, 0);
        game.endText = Text("End Text", canvas, -800, 40, "The device restarted. Unsaved work is lost.\nSpace: try again").gameObject;
        game.endText.SetActive(false);
    }

    static AudioClip Clip(string name)
    {
        return new AudioClip { name = name };
    }

    /// <summary>
    /// The RectTransform goes on before SetParent: AddComponent swaps out the plain Transform,
    /// which a parent set earlier would keep in its children list.
    /// </summary>
    static RectTransform Ui(string name, Transform parent, float x, float y, float width, float height)
    {
        RectTransform rect = new GameObject(name).AddComponent<RectTransform>();
        rect.SetParent(parent);
        rect.localPosition = new Vector3(x, y, 0);
        rect.sizeDelta = new Vector2(width, height);
        return rect;
    }

    static Transform Group(string name, Transform parent, out GameObject root)
    {
        root = Ui(name, parent, 0, 0, 0, 0).gameObject;
        return root.transform;
    }

    // A text is drawn from its rect's top-left corner: with no size given, that is (x, y).
    static TextMeshProUGUI Text(string name, Transform parent, float x, float y, string text, float width = 0, float height = 0)
    {
        TextMeshProUGUI textMesh = Ui(name, parent, x, y, width, height).gameObject.AddComponent<TextMeshProUGUI>();
        textMesh.text = text;
        return textMesh;
    }

    /// <summary>
    /// Every cell the rect touches, even in part, becomes '#', since Program floors the top-left
    /// edge and ceils the bottom-right.
    /// </summary>
    static Image Box(string name, Transform parent, float x, float y, float width, float height)
    {
        return Ui(name, parent, x, y, width, height).gameObject.AddComponent<Image>();
    }

    // A shutdown bar at the canvas's top or bottom edge, stretched across it: its width is the
    // canvas's and its height the sizeDelta's.
    static Image Bar(string name, Transform canvas, float y, float anchorY)
    {
        Image bar = Box(name, canvas, 0, y, 0, 0);
        bar.rectTransform.anchorMin = new Vector2(0, anchorY);
        bar.rectTransform.anchorMax = new Vector2(1, anchorY);
        return bar;
    }
}
