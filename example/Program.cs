// Does the engine's part: loads the scene and runs its first frames.
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static void Main()
    {
        SceneManager.Register(GameScene.Name, GameScene.Build);
        SceneManager.LoadScene(GameScene.Name);
        Engine.Step(0);
        Engine.Step(0);
    }
}
