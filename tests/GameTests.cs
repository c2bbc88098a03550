/*
 * Runs the Game component through xUnit tests by stepping the engine a fixed 1/30 s per frame and
 * feeding keys and text through Input, so all timing is simulated and counted in frames. The
 * constructor gives each test a freshly loaded scene. The stage helpers build on each other: each
 * ToTask calls the one before it, then Win follows, so a test reaches a late stage by replaying
 * every earlier stage. The game property searches the active scene on every read, so after a
 * restart it returns the new Game instance, and the restart tests compare instances by reference.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Plays the game as the example joins it: the scene from example/Scene.cs, frames run through the
// engine's stand-in, keys fed through its Input. One class, so the tests run one at a time.
public class GameTests
{
    /// <summary>
    /// Every wait is counted in steps of this size, so a 30-second limit allows about 900 frames.
    /// </summary>
    const float FrameTime = 1 / 30f;

    /// <summary>
    /// xUnit makes a new instance for each test, so every test registers and loads the scene again,
    /// then runs one frame so the scene's components have started before the test reads them.
    /// </summary>
    public GameTests()
    {
        SceneManager.Register(GameScene.Name, GameScene.Build);
        SceneManager.LoadScene(GameScene.Name);
        Frame();
    }

    static Game game
    {
        // First throws if no root object carries a Game, so a test fails outright rather than
        // reading null.
        get { return SceneManager.GetActiveScene().GetRootGameObjects().Select(o => o.GetComponent<Game>()).First(g => g != null); }
    }

    static void Frame()
    {
        Engine.Step(FrameTime);
    }

    static void Until(System.Func<bool> done, float seconds = 30)
    {
        // done is checked before each frame, so a condition that already holds costs no frames;
        // the 1.1-second limits used elsewhere give a one-second tick a few frames of slack.
        for (float waited = 0; !done(); waited += FrameTime)
        {
            Assert.True(waited < seconds, "timed out");
            Frame();
        }
    }

    static void Wait(float seconds)
    {
        // Runs frames whatever the state, about seconds / FrameTime of them; for example, Wait(3)
        // runs about 90.
        for (float waited = 0; waited < seconds; waited += FrameTime)
        {
            Frame();
        }
    }

    static void Tap(KeyCode key)
    {
        // The press is only seen by the game during the frame that follows.
        Input.Press(key);
        Frame();
    }

    // Presses the key it names each frame until done.
    static void PressUntil(System.Func<bool> done, System.Func<KeyCode> key)
    {
        // key is evaluated anew each frame, so the pressed direction can flip as the position
        // changes; the whole search is capped at 5 seconds.
        Until(() =>
        {
            // Checking first means no key is pressed on the frame the goal is reached.
            if (done())
            {
                return true;
            }
            Input.Press(key());
            return false;
        }, 5);
    }

    static void Type(string text, KeyCode then)
    {
        // Both the text and the confirming key are queued before one frame, so the game handles
        // them in the same frame.
        Input.Type(text);
        Tap(then);
    }

    static int Played(AudioClip clip)
    {
        // The played list only grows, so tests compare counts taken before and after an action.
        return game.audioSource.played.Count(played => played == clip);
    }

    // The dialog takes keys once its controls line starts typing.
    static void ToDialog()
    {
        // The controls text is empty until the dialog is reached.
        Until(() => game.controlsText.text != "");
    }

    static void ToTask1()
    {
        ToDialog();
        // Down then Return picks the second option, which leads into Task 1.
        Tap(KeyCode.DownArrow);
        Tap(KeyCode.Return);
        Until(() => game.task1InputText.enabled);
    }

    static void ToTask2()
    {
        ToTask1();
        // The lowercase answer passes here; the Task 1 test also shows that mixed case is
        // accepted.
        Type("toolkit", KeyCode.Return);
        Until(() => game.task2InputText.enabled);
    }

    static int Sum()
    {
        // Parses a line such as "12+30=": trimming '=' and splitting on '+' gives 12 and 30, so
        // the answer is 42. int.Parse throws if any part is not a number.
        return game.task2Text2.text.TrimEnd('=').Split('+').Sum(int.Parse);
    }

    static void ToTask3()
    {
        ToTask2();
        Type(Sum().ToString(), KeyCode.Return);
    }

    // Launches the arrow and steers it to the height, then lets it fly on.
    static void Fly(float height)
    {
        Tap(KeyCode.Space);
        // Steering stops within 10 units of the height; for height 80 from y 0 it presses Up until
        // y reaches at least 70.
        PressUntil(() => System.Math.Abs(game.task3Arrow.localPosition.y - height) <= 10, () => height > game.task3Arrow.localPosition.y ? KeyCode.UpArrow : KeyCode.DownArrow);
    }

    // Above or below the bird group that shows: each leaves a way round.
    static float WayRound()
    {
        Transform birds = game.task3Birds.First(group => group.activeSelf).transform;
        // Tries 80 first, then -80, and takes the first height where every bird in the shown group
        // is at least 30 units away vertically; First throws if neither height is clear.
        return new float[] { 80, -80 }.First(y => birds.Cast<Transform>().All(bird => System.Math.Abs(bird.localPosition.y - y) >= 30));
    }

    static void ToTask4()
    {
        ToTask3();
        Fly(WayRound());
        // The task is over once task3Root tests false.
        Until(() => !game.task3Root, 5);
    }

    static int ShipsLeft()
    {
        return game.task4Ships.Count(ship => ship.gameObject.activeSelf);
    }

    // Moves under a ship, aiming ahead of the ships' sway, and fires until so many are left.
    static void Shoot(int left)
    {
        float shipsX = game.task4ShipsRoot.localPosition.x;
        // The loop also ends once task4Root tests false, so clearing the last ship does not time
        // out.
        for (float waited = 0; game.task4Root && ShipsLeft() > left; waited += FrameTime)
        {
            Assert.True(waited < 20, "timed out");
            // Converts last frame's shift into units per second; if the ships moved 2 units, sway
            // is 60 and the aim point leads the ship by 18.
            float sway = (game.task4ShipsRoot.localPosition.x - shipsX) / FrameTime;
            shipsX = game.task4ShipsRoot.localPosition.x;
            float gap = game.task4Ships.First(ship => ship.gameObject.activeSelf).transform.position.x + sway * 0.3f - game.task4Player.position.x;
            // Moves while more than 20 units off the aim point, and otherwise fires.
            Input.Press(System.Math.Abs(gap) > 20 ? (gap > 0 ? KeyCode.RightArrow : KeyCode.LeftArrow) : KeyCode.UpArrow);
            Frame();
        }
    }

    static void ToTask5()
    {
        ToTask4();
        Shoot(0);
        // After the wave the next dialog types its controls line again.
        ToDialog();
    }

    static void ToTask6()
    {
        ToTask5();
        Tap(KeyCode.DownArrow);
        Tap(KeyCode.Return);
        // The list is ready once the cursor marker "*>" is drawn.
        Until(() => game.task6Text2.text.Contains("*>"));
    }

    static void Win()
    {
        ToTask6();
        // Twelve Downs put the cursor on the line at index 12, the line the Task 6 test ends.
        for (int i = 0; i < 12; i++)
        {
            Tap(KeyCode.DownArrow);
        }
        Tap(KeyCode.Return);
    }

    [Fact]
    public void IntroTypesItsLineThenStartsTheCountdownAndTheDialog()
    {
        string line = game.introText5.text;
        Frame();
        // The intro text changes on the very next frame and must read as it did at load once
        // "Update available" shows.
        Assert.NotEqual(line, game.introText5.text);
        Until(() => game.introText1.text == "Update available");
        Assert.Equal(line, game.introText5.text);
        Until(() => !game.introRoot);
        Assert.Equal("Restarting in \n60 sec", game.countDownText.text);
        Until(() => game.countDownText.text == "Restarting in \n59 sec", 1.1f);
        Until(() => game.whatAboutNoText2.text == "*>Restart now (lose unsaved data)\n* Stop automatic update");
        Assert.Equal("The update is ready. Choose an option:", game.whatAboutNoText1.text);
    }

    [Fact]
    public void CountdownTicksEachSecondAndShutsDownAtZero()
    {
        ToDialog();
        Until(() => game.countDownText.text == "Restarting in \n30 sec", 31);
        Until(() => game.countDownText.text == "Restarting in \n29 sec", 1.1f);
        Until(() => game.countDownText.text == "Restarting in \n0 sec", 30);
        // The shutdown sound is not played on the frame the countdown shows 0, only within the
        // following second.
        Assert.Equal(0, Played(game.shurtdownSoundEffect));
        Until(() => Played(game.shurtdownSoundEffect) == 1, 1.1f);
    }

    [Fact]
    public void DialogCursorMovesAndDownReturnStopsTheUpdate()
    {
        ToDialog();
        Tap(KeyCode.DownArrow);
        Assert.Equal("* Restart now (lose unsaved data)\n*>Stop automatic update", game.whatAboutNoText2.text);
        Tap(KeyCode.UpArrow);
        Assert.Equal("*>Restart now (lose unsaved data)\n* Stop automatic update", game.whatAboutNoText2.text);
        Tap(KeyCode.DownArrow);
        Tap(KeyCode.Return);
        Assert.False(game.whatAboutNoRoot.activeSelf);
        Assert.True(game.task1Root.activeSelf);
    }

    [Fact]
    public void Task1MasksTheInputAndTakesThePasswordInAnyCase()
    {
        ToTask1();
        Input.Type("ab1");
        Frame();
        // Three typed characters show as three stars plus the "_" cursor.
        Assert.Equal("***_", game.task1InputText.text);
        Tap(KeyCode.Backspace);
        Assert.Equal("**_", game.task1InputText.text);
        Tap(KeyCode.Return);
        Assert.Equal("_", game.task1InputText.text);
        Assert.Equal(1, Played(game.errorSound));
        Type("ToolKit", KeyCode.Return);
        Assert.False(game.task1Root);
        Assert.True(game.task2Root.activeSelf);
    }

    [Fact]
    public void Task2TakesTheSumAndANewerControlsLineWins()
    {
        ToTask2();
        // One more than the sum is always a wrong answer.
        Type((Sum() + 1).ToString(), KeyCode.Return);
        Assert.Equal("", game.task2InputText.text);
        Assert.Equal(1, Played(game.errorSound));
        // Task 2's controls line is still typing when Task 3 starts its own.
        Type(Sum().ToString(), KeyCode.Return);
        Assert.True(game.task3Root.activeSelf);
        Wait(3);
        // After 3 seconds the controls text must still be Task 3's, so Task 2's unfinished line
        // did not overwrite it.
        Assert.Equal(game.task3Controls, game.controlsText.text);
    }

    [Fact]
    public void Task3ArrowGoesBackOnABirdOrPastTheEdgeAndReachesTheTarget()
    {
        ToTask3();
        Vector3 start = game.task3Arrow.position;
        // A bird stands on the straight line; at 200 the arrow passes over the target.
        foreach (float height in new float[] { 0, 200 })
        {
            int errors = Played(game.errorSound);
            Fly(height);
            // A failed flight plays an error sound within 4 seconds and puts the arrow back at its
            // start.
            Until(() => Played(game.errorSound) > errors, 4);
            Assert.Equal(start.x, game.task3Arrow.position.x);
            Assert.Equal(start.y, game.task3Arrow.position.y);
        }
        Fly(WayRound());
        Until(() => !game.task3Root, 4);
        Assert.True(game.task4Root.activeSelf);
    }

    [Fact]
    public void Task4ShotsRemoveShipsMissesBuzzAndALandedShipResetsTheWave()
    {
        ToTask4();
        // Far left, a shot hits nothing; the miss buzzes and hides the bullet.
        PressUntil(() => game.task4Player.position.x <= -900, () => KeyCode.LeftArrow);
        int errors = Played(game.errorSound);
        Tap(KeyCode.UpArrow);
        Until(() => Played(game.errorSound) > errors, 1);
        Assert.False(game.task4Bullet.gameObject.activeSelf);
        Shoot(7);
        Assert.Equal(7, ShipsLeft());
        errors = Played(game.errorSound);
        // Waits for the count to return to all 8 ships, with exactly one error sound from the ship
        // that landed.
        Until(() => ShipsLeft() == 8, 25);
        Assert.Equal(errors + 1, Played(game.errorSound));
        Shoot(0);
        Assert.True(game.task5Root.activeSelf);
    }

    [Theory]
    [InlineData(KeyCode.DownArrow)]
    [InlineData(KeyCode.UpArrow)]
    public void Task5GoesOnOrShutsDown(KeyCode key)
    {
        ToTask5();
        Tap(key);
        Tap(KeyCode.Return);
        // Down continues to Task 6, and Up shuts down and plays the shutdown sound once.
        Assert.Equal(key == KeyCode.DownArrow, game.task6Root.activeSelf);
        Assert.Equal(key == KeyCode.UpArrow ? 1 : 0, Played(game.shurtdownSoundEffect));
    }

    [Fact]
    public void Task6CursorIsClampedAndOnlyTheUpdateProcessEnds()
    {
        ToTask6();
        // Each line starts with a two-character cursor marker, hence Substring(2) below.
        string[] lines = game.task6Text2.text.TrimEnd('\n').Split('\n');
        // Up on the first line keeps the cursor there.
        Tap(KeyCode.UpArrow);
        Assert.StartsWith("*>", game.task6Text2.text);
        int errors = Played(game.errorSound);
        Tap(KeyCode.Return);
        Assert.Equal(errors + 1, Played(game.errorSound));
        Assert.StartsWith("*>", game.task6Text2.text);
        // Presses Down once per line, more than needed, to show the cursor stops on the last line.
        for (int i = 0; i < lines.Length; i++)
        {
            Tap(KeyCode.DownArrow);
        }
        Assert.EndsWith("*>" + lines[lines.Length - 1].Substring(2) + "\n", game.task6Text2.text);
        // Walks back up from the last line to index 12.
        for (int i = lines.Length - 1; i > 12; i--)
        {
            Tap(KeyCode.UpArrow);
        }
        Tap(KeyCode.Return);
        Assert.True(game.task6KillTask2.activeSelf);
        Until(() => !game.task6Text2.text.Contains(lines[12].Substring(2)), 2);
        // Ending that process removes exactly one line from the list.
        Assert.Equal(lines.Length - 1, game.task6Text2.text.TrimEnd('\n').Split('\n').Length);
        Until(() => game.wonRoot.activeSelf, 5);
    }

    [Fact]
    public void WinShowsTheWinTextThenTheCreditsAndSpaceRestarts()
    {
        // Read before winning, to show the win text is unchanged when the credits appear.
        string winText = game.wonText1.text;
        Win();
        Until(() => game.countDownText.text == "", 1.1f);
        Until(() => game.wonCredits.activeSelf, 15);
        Assert.Equal(winText, game.wonText1.text);
        Assert.False(game.gameRoot.activeSelf);
        Game won = game;
        Tap(KeyCode.Space);
        // Space reloads the scene, so the property now finds a different Game.
        Assert.NotSame(won, game);
        Assert.True(game.introRoot.activeSelf);
    }

    [Fact]
    public void ShutdownClosesTheBarsShowsTheEndTextThenSpaceRestarts()
    {
        ToDialog();
        Tap(KeyCode.UpArrow);
        Tap(KeyCode.Return);
        Assert.Equal(1, Played(game.shurtdownSoundEffect));
        Game over = game;
        Tap(KeyCode.Space);
        // One frame after Space the top bar is still moving, neither closed nor at full height.
        Assert.InRange(game.shutdownImageTop.rectTransform.sizeDelta.y, 1, 539);
        Until(() => game.endText.activeSelf, 2);
        Vector3[] top = new Vector3[4], bottom = new Vector3[4];
        game.shutdownImageTop.rectTransform.GetWorldCorners(top);
        game.shutdownImageBot.rectTransform.GetWorldCorners(bottom);
        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so the bars meet
        // at y 0 and are at least 1920 wide.
        Assert.True(top[0].y <= 0 && bottom[1].y >= 0 && top[2].x - top[0].x >= 1920, "the bars cover the screen");
        Assert.False(game.blitTest.enabled);
        // The first Space only starts closing the bars; only the second one reloads.
        Assert.Same(over, game);
        Tap(KeyCode.Space);
        Assert.NotSame(over, game);
    }

    [Fact]
    public void EscapeQuits()
    {
        bool quit = false;
        System.Action onQuit = () => quit = true;
        Application.quitting += onQuit;
        Tap(KeyCode.Escape);
        // Unsubscribed at once, since Application's event outlives this test instance.
        Application.quitting -= onQuit;
        Assert.True(quit);
    }

    [Fact]
    public void CreditsTwitterButtonOpensTheStudiosPage()
    {
        Win();
        Until(() => game.wonCredits.activeSelf, 15);
        // Calls the button's method directly, then reads the address Application recorded.
        game.Twitter();
        Assert.Equal("https://twitter.com/SampleStudio", Application.openedURL);
    }
}
