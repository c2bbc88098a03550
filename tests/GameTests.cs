using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Plays the game as the example joins it: the scene from example/Scene.cs, frames run through the
// engine's stand-in, keys fed through its Input. One class, so the tests run one at a time.
public class GameTests
{
    const float FrameTime = 1 / 30f;

    public GameTests()
    {
        SceneManager.Register(GameScene.Name, GameScene.Build);
        SceneManager.LoadScene(GameScene.Name);
        Frame();
    }

    static Game game
    {
        get { return SceneManager.GetActiveScene().GetRootGameObjects().Select(o => o.GetComponent<Game>()).First(g => g != null); }
    }

    static void Frame()
    {
        Engine.Step(FrameTime);
    }

    static void Until(System.Func<bool> done, float seconds = 30)
    {
        for (float waited = 0; !done(); waited += FrameTime)
        {
            Assert.True(waited < seconds, "timed out");
            Frame();
        }
    }

    static void Tap(KeyCode key)
    {
        Input.Press(key);
        Frame();
    }

    [Fact]
    public void IntroTypesItsLineThenStartsTheCountdownAndTheDialog()
    {
        string line = game.introText5.text;
        Frame();
        Assert.NotEqual(line, game.introText5.text);
        Until(() => game.introText1.text == "Update available");
        Assert.Equal(line, game.introText5.text);
        Until(() => !game.introRoot);
        Assert.Equal("Restarting in \n60 sec", game.countDownText.text);
        Until(() => game.countDownText.text == "Restarting in \n59 sec", 1.1f);
        Until(() => game.whatAboutNoText2.text == "*>Restart now (lose unsaved data)\n* Stop automatic update");
        Assert.Equal("The update is ready. Choose an option:", game.whatAboutNoText1.text);
    }
}
