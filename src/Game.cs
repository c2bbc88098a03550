/*
 * Runs a short keyboard-driven puzzle game as a single state machine on one MonoBehaviour. An
 * intro coroutine starts a countdown, which runs in parallel for the rest of play, and then a
 * chain of stages. Each stage is opened by a coroutine that reveals its UI and typed text, and
 * Update then routes each frame to that stage's update method through the state field. A stage
 * ends by destroying its root, clearing the controls text and starting the next stage's coroutine
 * by name. Both ways of losing, choosing restart or letting the countdown run out, stop every
 * coroutine and run the shutdown sequence. Winning sets gameWon, which silences the countdown and
 * per-frame task input.
 */
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Game : MonoBehaviour
{
    /// <summary>
    /// Stages that Update dispatches on. Won and TheEnd have no case in the switch, so while either
    /// is set no stage input is handled; Intro_IE uses Won this way as an idle state.
    /// </summary>
    private enum State
    {
        Won,
        WhatAboutNo,
        TheEnd,
        Task1,
        Task2,
        Task3,
        Task4,
        Task5,
        Task6
    }

    /// <summary>
    /// Holds its default, the first member Won, until Intro_IE assigns it.
    /// </summary>
    private State state;

    [TitleGroup("General")]
    public bool debug;
    /// <summary>
    /// Set only by EndGame. Once true, Update ignores all input except Escape and the Space retry.
    /// </summary>
    private bool gameOver;
    /// <summary>
    /// Set when the Task6 answer is right. Update then only waits for Space, StartCountDown clears
    /// itself, and Task6UpdateList drops row 12.
    /// </summary>
    private bool gameWon;
    public AudioSource audioSource;
    public AudioClip[] typingSounds;
    /// <summary>
    /// Only its volume is changed, to 0.5 while ShowText or ShowText3 is typing and to 0
    /// afterwards; it is never played or stopped here.
    /// </summary>
    public AudioSource computerTypingSound;
    public AudioClip errorSound;
    public AudioClip goodSound;
    public GameObject gameRoot;
    public GameObject wonCredits;

    [TitleGroup("Controls")]
    public TextMeshProUGUI controlsText;
    /// <summary>
    /// Counter used by ShowControls. Each call bumps it, so an older controls-typing coroutine sees
    /// a newer number and stops, and only the latest controls text keeps typing.
    /// </summary>
    public int controlsId;

    [TitleGroup("Count Down")]
    public int startCountDown;
    public TextMeshProUGUI countDownText;
    public BlitTest blitTest;
    public GameObject endText;
    private int countDown;
    /// <summary>
    /// Set at the very end of EndGame, so Space reloads the scene only after the shutdown animation
    /// and end text are shown.
    /// </summary>
    private bool spaceToTryAgain;

    public AudioClip shurtdownSoundEffect;

    [TitleGroup("Shutdown")]
    public Image shutdownImageTop;
    public Image shutdownImageBot;

    [TitleGroup("Intro")]
    public GameObject introRoot;
    public TextMeshProUGUI introText1;
    public TextMeshProUGUI introText2;
    public GameObject introText3;
    public TextMeshProUGUI introText5;

    [TitleGroup("WhatAboutNo")]
    public GameObject whatAboutNoRoot;
    public TextMeshProUGUI whatAboutNoText1;
    public TextMeshProUGUI whatAboutNoText2;
    [TextArea(5, 5)]
    public string whatAboutNoControls;
    /// <summary>
    /// A value of 0 is the restart option and loses; 1 continues to Task1. It starts at 0, so
    /// pressing Return before any arrow key chooses restart.
    /// </summary>
    private int whatAboutNoSeleted;
    private bool whatAboutNoUserInput;

    [TitleGroup("Task 1")]
    public GameObject task1Root;
    [TextArea(5, 5)]
    public string task1Controls;
    public TextMeshProUGUI task1Text1;
    public TextMeshProUGUI task1Text2;
    public TextMeshProUGUI task1InputText;
    /// <summary>
    /// Raw typed characters. The screen only shows them masked by Task1UpdateInputText.
    /// </summary>
    private string task1Input = "";
    private float task1NextDeleteTime;

    [TitleGroup("Task 2")]
    public GameObject task2Root;
    [TextArea(5, 5)]
    public string task2Controls;
    public TextMeshProUGUI task2Text1;
    public TextMeshProUGUI task2Text2;
    public TextMeshProUGUI task2InputText;
    private string task2Input = "";
    private float task2NextDeleteTime;
    private int task2Answer;

    [TitleGroup("Task 3")]
    public GameObject task3Root;
    [TextArea(5, 5)]
    public string task3Controls;
    public RectTransform task3Arrow;
    public RectTransform task3Target;
    /// <summary>
    /// World position captured when Task3 starts; the arrow goes back here after every miss.
    /// </summary>
    private Vector2 task3ArrowStartPosition;
    public float task3ArrowSpeed;
    public float task3ArrowUpDownSpeed;
    private bool task3ArrowFlying;
    public GameObject[] task3Birds;
    /// <summary>
    /// Overwritten at Task3 start with one random entry of task3Birds. Its direct children are the
    /// obstacles the arrow must avoid.
    /// </summary>
    public GameObject task3SelectedBirds;

    [TitleGroup("Task 4")]
    public GameObject task4Root;
    [TextArea(5, 5)]
    public string task4Controls;
    public RectTransform task4Player;
    public RectTransform task4ShipsRoot;
    public List<TextMeshProUGUI> task4Ships;

    /// <summary>
    /// Seconds left until the ships swap text frames. task4NextAnimationIndex flips between the two
    /// frames.
    /// </summary>
    private float task4NextAnimationUpdate;
    private bool task4NextAnimationIndex;

    public float task4PlayerMoveSpeed;
    public RectTransform task4Bullet;
    public float task4LaserMoveSpeed;

    /// <summary>
    /// Offsets of the ship formation. Y falls by task4ShipMoveDownSpeed per second, and X is
    /// elapsed seconds fed into a sine for side-to-side sway.
    /// </summary>
    private float task4ShipYPosition;
    private float task4ShipXPosition;
    public float task4ShipMoveDownSpeed;

    public RectTransform task4PlayerKillLine;

    [TitleGroup("Task 5")]
    public GameObject task5Root;
    public TextMeshProUGUI task5Text1;
    public TextMeshProUGUI task5Text2;
    public TextMeshProUGUI task5Text3;
    public TextMeshProUGUI task5Text4;
    [TextArea(5, 5)]
    public string task5Controls;
    private int task5Seleted;
    private bool task5UserInput;

    [TitleGroup("Task 6")]
    public GameObject task6Root;
    [TextArea(5, 5)]
    public string task6Controls;
    public TextMeshProUGUI task6Text1;
    public TextMeshProUGUI task6Text2;
    private int task6Seleted;
    private bool task6UserInput;
    /// <summary>
    /// Lines of task6Text2's scene text, split once when Task6 starts. The selected row has its
    /// first two characters replaced by "*&gt;".
    /// </summary>
    private List<string> task6List;

    public GameObject task6KillTask1;
    public GameObject task6KillTask2;
    public GameObject task6KillTask3;
    public GameObject task6KillTask4;

    [TitleGroup("Won")]
    public GameObject wonRoot;
    public TextMeshProUGUI wonText1;

    /// <summary>
    /// Hides every stage root and the credits and blanks the shared texts before Start runs, so
    /// only the intro and the roots left out here stay as authored.
    /// </summary>
    private void Awake()
    {
        task1Root.SetActive(false);
        task2Root.SetActive(false);
        task3Root.SetActive(false);
        task4Root.SetActive(false);
        task5Root.SetActive(false);
        task6Root.SetActive(false);
        wonRoot.SetActive(false);

        gameRoot.SetActive(true);
        wonCredits.SetActive(false);

        whatAboutNoRoot.SetActive(false);

        controlsText.text = countDownText.text = introText1.text = introText2.text = "";
    }

    private void Start()
    {
        // Coroutines in this class are started by name or by IEnumerator; StopAllCoroutines in the
        // loss paths halts both kinds alike.
        StartCoroutine("Intro_IE");
    }

    private void Update()
    {
        // Escape is checked before the gameOver and gameWon early returns, so it quits from any
        // stage.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
        if (gameOver)
        {
            if (spaceToTryAgain && Input.GetKeyDown(KeyCode.Space))
            {
                SceneManager.LoadScene(SceneManager.GetActiveScene().name);
            }
            return;
        }
        if (gameWon)
        {
            // Unlike the game-over branch, a win allows a reload at once, without waiting for a
            // flag.
            if (Input.GetKeyDown(KeyCode.Space))
            {
                SceneManager.LoadScene(SceneManager.GetActiveScene().name);
            }
            return;
        }
        // Random.Range with int bounds excludes the upper bound, so the index always falls within
        // typingSounds.
        if (Input.anyKeyDown)
        {
            audioSource.PlayOneShot(typingSounds[Random.Range(0, typingSounds.Length)]);
        }
        switch (state)
        {
            case State.WhatAboutNo:
                WhatAboutNo_Update();
                break;
            case State.Task1:
                Task1_Update();
                break;
            case State.Task2:
                Task2_Update();
                break;
            case State.Task3:
                Task3_Update();
                break;
            case State.Task4:
                Task4_Update();
                break;
            case State.Task5:
                Task5_Update();
                break;
            case State.Task6:
                Task6_Update();
                break;
        }
    }

    private IEnumerator Intro_IE()
    {
        // Won is used here only so that Update dispatches nothing while the intro plays.
        state = State.Won;
        introRoot.SetActive(true);
        // Retypes introText5's own authored text slowly, with a key click for each step.
        yield return ShowText2(introText5.text, introText5);
        introText3.SetActive(false);
        PlayGoodSound();
        yield return new WaitForSeconds(0.5f);
        yield return ShowText("Update available", introText1, false);
        yield return new WaitForSeconds(0.5f);
        yield return ShowText("Your device will automatically restart in only one minute", introText2, false);
        yield return new WaitForSeconds(1f);
        // The countdown and the first choice start together, so the timer keeps running through
        // every stage until a win or a loss.
        Destroy(introRoot);
        StartCoroutine("StartCountDown");
        StartCoroutine("WhatAboutNo_IE");
    }

    #region WhatAboutNo

    private IEnumerator WhatAboutNo_IE()
    {
        state = State.WhatAboutNo;
        whatAboutNoRoot.SetActive(true);
        // Each stage reads the text authored in the scene, blanks the field, then types the text
        // back. Task1, Task2, Task5 and Task6 reuse this pattern.
        string text1 = whatAboutNoText1.text;
        whatAboutNoText1.text = "";
        string text2 = whatAboutNoText2.text;
        whatAboutNoText2.text = "";
        yield return ShowText(text1, whatAboutNoText1);
        yield return new WaitForSeconds(0.5f);
        yield return ShowText(text2, whatAboutNoText2);
        // Input is accepted only after both texts have finished typing.
        whatAboutNoUserInput = true;
        StartCoroutine(ShowControls(whatAboutNoControls));
        yield return new WaitForSeconds(1f);
    }

    private void WhatAboutNo_Update()
    {
        if (!whatAboutNoUserInput)
        {
            return;
        }
        // Each arrow press rewrites the whole menu with the ">" marker on the chosen row; pressing
        // the same direction again changes nothing.
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            whatAboutNoText2.text = "*>Restart now (lose unsaved data)\n* Stop automatic update";
            whatAboutNoSeleted = 0;
        }
        if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            whatAboutNoText2.text = "* Restart now (lose unsaved data)\n*>Stop automatic update";
            whatAboutNoSeleted = 1;
        }
        if (Input.GetKeyDown(KeyCode.Return))
        {
            // Any nonzero selection is the stop option. This root is only deactivated, while later
            // stages destroy theirs.
            if (whatAboutNoSeleted != 0)
            {
                whatAboutNoRoot.SetActive(false);
                controlsText.text = "";
                StartCoroutine("Task1_IE");
                return;
            }
            // Choosing restart loses. StopAllCoroutines halts the countdown and any typing first,
            // so the countdown cannot start a second EndGame.
            StopAllCoroutines();
            StartCoroutine("EndGame");
        }
    }

    #endregion WhatAboutNo

    #region Task1

    private IEnumerator Task1_IE()
    {
        state = State.Task1;
        task1Root.SetActive(true);
        // The enabled state of the input text is the gate for Task1_Update, so typing is ignored
        // until the prompt has been shown.
        task1InputText.enabled = false;

        string text1 = task1Text1.text;
        task1Text1.text = "";
        string text2 = task1Text2.text;
        task1Text2.text = "";

        yield return ShowText(text1, task1Text1);
        yield return new WaitForSeconds(0.5f);
        yield return ShowText(text2, task1Text2);

        task1InputText.enabled = true;
        StartCoroutine(ShowControls(task1Controls));
    }

    private void Task1_Update()
    {
        if (!task1InputText.enabled)
        {
            return;
        }

        // Input.inputString holds the characters typed this frame. Only letters and digits are
        // kept, so Space is handled separately below and backspace characters are ignored here.
        if (Input.anyKeyDown)
        {
            foreach (char c in Input.inputString.ToCharArray())
            {
                if (char.IsLetterOrDigit(c))
                {
                    task1Input += c;
                    Task1UpdateInputText();
                }
            }
        }
        // While Backspace is held, one character is deleted every 0.1 s. The timer only counts
        // down while the key is held and is cleared on release, so each press deletes at once.
        if (Input.GetKey(KeyCode.Backspace))
        {
            if (task1Input.Length > 0 && task1NextDeleteTime <= 0)
            {
                task1Input = task1Input.Substring(0, task1Input.Length - 1);
                Task1UpdateInputText();
                task1NextDeleteTime = 0.1f;
            }
            task1NextDeleteTime -= Time.deltaTime;
        }
        else
        {
            task1NextDeleteTime = 0;
        }
        if (Input.GetKeyDown(KeyCode.Space))
        {
            task1Input += " ";
            Task1UpdateInputText();
        }
        if (Input.GetKeyDown(KeyCode.Return))
        {
            // The comparison is case-insensitive. A wrong entry clears the whole input and plays
            // the error sound.
            if (task1Input.ToLower() == "toolkit")
            {
                PlayGoodSound();
                Destroy(task1Root);
                controlsText.text = "";
                StartCoroutine("Task2_IE");
                return;
            }
            task1Input = "";
            Task1UpdateInputText();
            PlayErrorSound();
        }
    }

    /// <summary>
    /// Builds the masked display as one asterisk per typed character followed by an underscore
    /// cursor; for example, an input of "ab" shows "**_".
    /// </summary>
    private void Task1UpdateInputText()
    {
        task1InputText.text = "";
        for (int i = 0; i < task1Input.Length; i++)
        {
            task1InputText.text += "*";
        }
        task1InputText.text += "_";
    }

    #endregion Task1

    #region Task2

    private IEnumerator Task2_IE()
    {
        state = State.Task2;
        task2Root.SetActive(true);
        // Each operand is 1 to 9 because the int upper bound is exclusive, so the sum ranges from
        // 5 to 45. For example, 3, 7, 1, 9 and 2 show "3+7+1+9+2=" with an answer of 22.
        int a = Random.Range(1, 10);
        int b = Random.Range(1, 10);
        int c = Random.Range(1, 10);
        int d = Random.Range(1, 10);
        int e = Random.Range(1, 10);
        // The equation is written into task2Text2 before that text is read back and blanked, so
        // the generated equation is what gets typed out.
        task2Text2.text = a + "+" + b + "+" + c + "+" + d + "+" + e + "=";
        task2Answer = a + b + c + d + e;
        task2InputText.enabled = false;

        string text1 = task2Text1.text;
        task2Text1.text = "";
        string text2 = task2Text2.text;
        task2Text2.text = "";

        yield return ShowText(text1, task2Text1);
        yield return new WaitForSeconds(0.5f);
        yield return ShowText(text2, task2Text2);

        task2InputText.enabled = true;
        StartCoroutine(ShowControls(task2Controls));
    }

    private void Task2_Update()
    {
        if (!task2InputText.enabled)
        {
            return;
        }

        if (Input.anyKeyDown)
        {
            foreach (char c in Input.inputString.ToCharArray())
            {
                if (char.IsDigit(c))
                {
                    task2Input += c;
                    task2InputText.text = task2Input;
                }
            }
        }
        // Uses the same hold-to-repeat deletion as Task1, with its own timer.
        if (Input.GetKey(KeyCode.Backspace))
        {
            if (task2Input.Length > 0 && task2NextDeleteTime <= 0)
            {
                task2Input = task2Input.Substring(0, task2Input.Length - 1);
                task2InputText.text = task2Input;
                task2NextDeleteTime = 0.1f;
            }
            task2NextDeleteTime -= Time.deltaTime;
        }
        else
        {
            task2NextDeleteTime = 0;
        }
        if (Input.GetKeyDown(KeyCode.Return))
        {
            // Compares strings, so an entry with a leading zero such as "022" fails even when the
            // number matches.
            if (task2Input.ToLower() == task2Answer.ToString())
            {
                PlayGoodSound();
                Destroy(task2Root);
                controlsText.text = "";
                StartCoroutine("Task3_IE");
                return;
            }
            task2Input = "";
            task2InputText.text = task2Input;
            PlayErrorSound();
        }
    }

    #endregion Task2

    #region Task3

    private IEnumerator Task3_IE()
    {
        state = State.Task3;
        task3Root.SetActive(true);
        // Captured before any movement, so it is the arrow's position as placed in the scene.
        task3ArrowStartPosition = task3Arrow.position;
        foreach (GameObject i in task3Birds)
        {
            i.SetActive(false);
        }
        // All groups are hidden first, so only the randomly chosen group is drawn and checked for
        // hits.
        task3SelectedBirds = task3Birds[Random.Range(0, task3Birds.Length)];
        task3SelectedBirds.SetActive(true);
        StartCoroutine(ShowControls(task3Controls));
        yield return new WaitForEndOfFrame();
    }

    private void Task3_Update()
    {
        // Space launches the arrow only while it is at rest. In flight it moves right at a
        // constant speed, and Up or Down steers it while held.
        if (!task3ArrowFlying && Input.GetKeyDown(KeyCode.Space))
        {
            task3ArrowFlying = true;
        }
        if (task3ArrowFlying)
        {
            task3Arrow.position += Vector3.right * task3ArrowSpeed * Time.deltaTime;

            if (Input.GetKey(KeyCode.UpArrow))
            {
                task3Arrow.position += Vector3.up * task3ArrowUpDownSpeed * Time.deltaTime;
            }
            if (Input.GetKey(KeyCode.DownArrow))
            {
                task3Arrow.position += Vector3.down * task3ArrowUpDownSpeed * Time.deltaTime;
            }
        }
        // Enumerating a Transform visits its direct children, each a bird RectTransform.
        foreach (Transform i in task3SelectedBirds.transform)
        {
            if (RectOverlaps(task3Arrow, i.gameObject.GetComponent<RectTransform>()))
            {
                PlayErrorSound();
                // Restores the saved world position, then forces local z to 0 while keeping local
                // x and y.
                task3Arrow.position = task3ArrowStartPosition;
                task3Arrow.localPosition = new Vector3(task3Arrow.localPosition.x, task3Arrow.localPosition.y, 0);
                task3ArrowFlying = false;
            }
        }
        // An arrow past local x 960 has missed everything and is reset like a bird hit.
        if (task3Arrow.localPosition.x > 960)
        {
            PlayErrorSound();
            task3Arrow.position = task3ArrowStartPosition;
            task3Arrow.localPosition = new Vector3(task3Arrow.localPosition.x, task3Arrow.localPosition.y, 0);
            task3ArrowFlying = false;
        }
        // Starting the next coroutine by name runs it up to its first yield at once, so state is
        // already Task4 on the next frame.
        if (RectOverlaps(task3Arrow, task3Target))
        {
            PlayGoodSound();
            Destroy(task3Root);
            controlsText.text = "";
            StartCoroutine("Task4_IE");
        }
    }

    #endregion Task3

    #region Task4

    private IEnumerator Task4_IE()
    {
        state = State.Task4;
        task4Root.SetActive(true);

        task4Bullet.gameObject.SetActive(false);

        StartCoroutine(ShowControls(task4Controls));

        yield return new WaitForEndOfFrame();
    }

    private void Task4_Update()
    {
        if (Input.GetKey(KeyCode.LeftArrow))
        {
            task4Player.position += Vector3.left * task4PlayerMoveSpeed * Time.deltaTime;
        }
        if (Input.GetKey(KeyCode.RightArrow))
        {
            task4Player.position += Vector3.right * task4PlayerMoveSpeed * Time.deltaTime;
        }
        // Only one bullet exists. Up fires it from the player's position only while it is hidden.
        if (!task4Bullet.gameObject.activeSelf)
        {
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                task4Bullet.gameObject.SetActive(true);
                task4Bullet.position = task4Player.position;
            }
        }
        else
        {
            task4Bullet.position += Vector3.up * task4LaserMoveSpeed * Time.deltaTime;
            // A bullet above local y 175 has missed; it is hidden so it can be fired again.
            if (task4Bullet.localPosition.y > 175)
            {
                PlayErrorSound();
                task4Bullet.gameObject.SetActive(false);
            }
            // The loop does not break after a hit, so one bullet can remove every active ship it
            // overlaps in the same frame. Hidden ships are skipped.
            foreach (TextMeshProUGUI i in task4Ships.ToArray())
            {
                if (i.gameObject.activeSelf && RectOverlaps(task4Bullet, i.gameObject.GetComponent<RectTransform>()))
                {
                    PlayGoodSound();
                    task4Bullet.gameObject.SetActive(false);
                    i.gameObject.SetActive(false);
                }
            }
        }
        // Every 0.75 seconds all ships swap between two text frames together.
        if (task4NextAnimationUpdate <= 0)
        {
            task4NextAnimationIndex = !task4NextAnimationIndex;
            foreach (TextMeshProUGUI i in task4Ships)
            {
                if (task4NextAnimationIndex)
                {
                    i.text = "{&&}\n \\/";
                }
                else
                {
                    i.text = "{&&}\n/\"\"\\";
                }
            }
            task4NextAnimationUpdate = 0.75f;
        }
        task4NextAnimationUpdate -= Time.deltaTime;
        task4ShipYPosition -= Time.deltaTime * task4ShipMoveDownSpeed;
        task4ShipXPosition += Time.deltaTime;

        // Sways the formation by plus or minus 200 around its origin. For example, after about
        // 1.57 seconds the x offset is sin(1.57) * 200 ≈ 200, while y keeps falling.
        task4ShipsRoot.localPosition = new Vector3(Mathf.Sin(task4ShipXPosition) * 200, task4ShipYPosition, 0);

        foreach (TextMeshProUGUI i in task4Ships)
        {
            // An active ship touching the kill line or the player resets the whole wave: offsets
            // return to 0, the bullet is hidden and every ship is shown again. The break stops
            // checking once the wave is reset.
            if (i.gameObject.activeSelf && (RectOverlaps(task4PlayerKillLine, i.gameObject.GetComponent<RectTransform>()) || RectOverlaps(task4Player, i.gameObject.GetComponent<RectTransform>())))
            {
                PlayErrorSound();
                task4ShipYPosition = 0;
                task4ShipXPosition = 0;
                task4Bullet.gameObject.SetActive(false);
                foreach (TextMeshProUGUI y in task4Ships)
                {
                    y.gameObject.SetActive(true);
                }
                break;
            }
        }
        // The stage is won when no ship is active, since hidden ships count as destroyed. An empty
        // ship list counts as won at once.
        bool winCondition = true;
        foreach (TextMeshProUGUI i in task4Ships)
        {
            if (i.gameObject.activeSelf)
            {
                winCondition = false;
                break;
            }
        }
        if (winCondition)
        {
            PlayGoodSound();
            Destroy(task4Root);
            controlsText.text = "";
            StartCoroutine("Task5_IE");
        }
    }

    #endregion Task4

    #region Task5

    private IEnumerator Task5_IE()
    {
        state = State.Task5;
        task5Root.SetActive(true);

        string text1 = task5Text1.text;
        task5Text1.text = "";
        string text2 = task5Text2.text;
        task5Text2.text = "";
        string text3 = task5Text3.text;
        task5Text3.text = "";
        string text4 = task5Text4.text;
        task5Text4.text = "";

        // The texts are typed in the order 1, 4, 3, 2, with the error sound before text 4. Text 2
        // is the option menu the player then navigates.
        yield return ShowText(text1, task5Text1, false);
        yield return new WaitForSeconds(1f);
        PlayErrorSound();
        yield return ShowText(text4, task5Text4, false);
        yield return new WaitForSeconds(1f);
        yield return ShowText(text3, task5Text3);
        yield return new WaitForSeconds(0.5f);
        yield return ShowText(text2, task5Text2);
        task5UserInput = true;
        StartCoroutine(ShowControls(task5Controls));
        yield return new WaitForSeconds(1f);
    }

    private void Task5_Update()
    {
        if (!task5UserInput)
        {
            return;
        }
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            task5Text2.text = "*>Restart now (lose unsaved data)\n* Manually stop update";
            task5Seleted = 0;
        }
        if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            task5Text2.text = "* Restart now (lose unsaved data)\n*>Manually stop update";
            task5Seleted = 1;
        }
        if (Input.GetKeyDown(KeyCode.Return))
        {
            // Uses the same two-option scheme as WhatAboutNo: selection 1 moves on to Task6, and 0
            // loses.
            if (task5Seleted != 0)
            {
                PlayGoodSound();
                Destroy(task5Root);
                controlsText.text = "";
                StartCoroutine("Task6_IE");
                return;
            }
            StopAllCoroutines();
            StartCoroutine("EndGame");
        }
    }

    #endregion Task5

    #region Task6

    private IEnumerator Task6_IE()
    {
        state = State.Task6;
        task6Root.SetActive(true);

        // Overlays that Task6KillTask_IE reveals later start hidden.
        task6KillTask4.SetActive(false);
        task6KillTask2.SetActive(false);
        task6KillTask3.SetActive(false);
        task6KillTask4.SetActive(false);

        // Split before the text is blanked, so the number of scene lines sets the range of
        // selectable rows.
        task6List = task6Text2.text.Split('\n').ToList();

        string text1 = task6Text1.text;
        task6Text1.text = "";
        string text2 = task6Text2.text;
        task6Text2.text = "";

        yield return ShowText(text1, task6Text1);
        // ShowText3 types about three characters per frame, much faster than ShowText.
        yield return ShowText3(text2, task6Text2);

        // Draws the list with the marker on row 0, the initial selection.
        Task6UpdateList();
        task6UserInput = true;
        StartCoroutine(ShowControls(task6Controls));
    }

    private void Task6_Update()
    {
        if (!task6UserInput)
        {
            return;
        }
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            // Task6UpdateList clamps the index, so pressing past either end of the list stays on
            // the first or last row.
            task6Seleted--;
            Task6UpdateList();
        }
        if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            task6Seleted++;
            Task6UpdateList();
        }
        if (Input.GetKeyDown(KeyCode.Return))
        {
            // Only row 12 is accepted. gameWon is set before the kill sequence starts, so the
            // countdown stops and the next redraw leaves row 12 out.
            if (task6Seleted == 12)
            {
                PlayGoodSound();
                gameWon = true;
                StartCoroutine("Task6KillTask_IE");
                return;
            }
            PlayErrorSound();
        }
    }

    private void Task6UpdateList()
    {
        // Clamps the selection to 0 through Count - 1; with 15 rows, an index of 15 becomes 14.
        // After a win, rows are copied unmarked and row 12 is omitted. Otherwise the selected
        // row's first two characters become "*>", turning "* abc" into "*>abc".
        task6Seleted = Mathf.Clamp(task6Seleted, 0, task6List.Count - 1);
        task6Text2.text = "";
        for (int i = 0; i < task6List.Count; i++)
        {
            if (gameWon)
            {
                if (i == 12)
                {
                    continue;
                }
                task6Text2.text += task6List[i] + "\n";
                continue;
            }
            if (i == task6Seleted)
            {
                task6Text2.text += "*>" + task6List[i].Substring(2, task6List[i].Length - 2) + "\n";
                continue;
            }
            task6Text2.text += task6List[i] + "\n";
        }
    }

    /// <summary>
    /// Plays a timed overlay sequence: overlay 2 for 1 second, during which the list is redrawn
    /// without row 12, then overlay 3 for 1 second and overlay 4 for 2 seconds, before moving to
    /// the win screen.
    /// </summary>
    private IEnumerator Task6KillTask_IE()
    {
        task6KillTask1.SetActive(false);

        task6KillTask2.SetActive(true);
        yield return new WaitForSeconds(1f);
        Task6UpdateList();

        task6KillTask2.SetActive(false);
        task6KillTask3.SetActive(true);
        yield return new WaitForSeconds(1f);
        task6KillTask3.SetActive(false);

        task6KillTask4.SetActive(true);
        yield return new WaitForSeconds(2f);

        Destroy(task6Root);
        controlsText.text = "";
        StartCoroutine("Won_IE");
    }

    #endregion Task6

    private IEnumerator Won_IE()
    {
        // Update already returns early because gameWon is set; Won here only marks the stage.
        state = State.Won;
        wonRoot.SetActive(true);

        string text = wonText1.text;
        wonText1.text = "";

        yield return new WaitForSeconds(1f);
        yield return ShowText2(text, wonText1);

        // Hides the whole game after the text finishes typing and leaves only the credits visible.
        gameRoot.SetActive(false);
        wonCredits.SetActive(true);
    }

    private IEnumerator StartCountDown()
    {
        // Counts down one per second. gameWon is checked at the top of each loop, so a win clears
        // the text within about a second. For example, a start of 60 shows 60 down to 0, waits one
        // more second, then runs EndGame. A start of 0 or less skips the loop and ends after 1
        // second.
        countDown = startCountDown;
        countDownText.text = "Restarting in \n" + countDown + " sec";
        while (countDown > 0)
        {
            if (gameWon)
            {
                countDownText.text = "";
                break;
            }
            yield return new WaitForSeconds(1f);
            countDown--;
            countDownText.text = "Restarting in \n" + countDown + " sec";
        }
        yield return new WaitForSeconds(1f);
        if (!gameWon)
        {
            // Halts every stage and typing coroutine so nothing else changes the screen during
            // shutdown.
            StopAllCoroutines();
            StartCoroutine("EndGame");
        }
    }

    private IEnumerator EndGame()
    {
        // gameOver is set first so that Update stops dispatching stage input immediately.
        gameOver = true;
        state = State.TheEnd;

        float size = 540;
        audioSource.Stop();
        audioSource.PlayOneShot(shurtdownSoundEffect);
        // Both bars grow at twice size per second, so they reach 540 in about half a second. Each
        // frame the bottom bar copies the top bar's size.
        while (shutdownImageTop.rectTransform.sizeDelta.y < size)
        {
            shutdownImageTop.rectTransform.sizeDelta += new Vector2(0, Time.deltaTime * size * 2);
            shutdownImageBot.rectTransform.sizeDelta = shutdownImageTop.rectTransform.sizeDelta;
            yield return new WaitForEndOfFrame();
        }
        // After the loop, both bars are set to an exact height of 1080 with an x delta of 0.
        shutdownImageTop.rectTransform.sizeDelta = new Vector2(0, 1080);
        shutdownImageBot.rectTransform.sizeDelta = shutdownImageTop.rectTransform.sizeDelta;
        yield return new WaitForSeconds(1f);
        // The end text appears only after the extra second. After that, spaceToTryAgain lets Space
        // reload the scene.
        blitTest.enabled = false;
        endText.SetActive(true);
        spaceToTryAgain = true;
    }

    /// <summary>
    /// Reveals prefixes of length 0 through Length inclusive, so the last step shows the whole
    /// text. For example, "Hi" shows "", then "H", then "Hi". The fast mode waits 0.01 seconds per
    /// step; otherwise each step waits a random 0.03 to 0.08 seconds.
    /// </summary>
    private IEnumerator ShowText(string text, TextMeshProUGUI obj, bool fast = true)
    {
        obj.text = "";
        int index = 0;
        computerTypingSound.volume = 0.5f;

        while (index <= text.Length)
        {
            obj.text = text.Substring(0, index);
            index++;
            if (!debug)
            {
                yield return new WaitForSeconds(fast ? 0.01f : Random.Range(0.03f, 0.08f));
            }
        }
        computerTypingSound.volume = 0;
    }

    /// <summary>
    /// Same reveal as ShowText, but slower at 0.1 to 0.2 seconds per step, with a key click on
    /// every step, the empty first step included.
    /// </summary>
    private IEnumerator ShowText2(string text, TextMeshProUGUI obj)
    {
        obj.text = "";
        int index = 0;

        while (index <= text.Length)
        {
            obj.text = text.Substring(0, index);
            index++;
            audioSource.PlayOneShot(typingSounds[Random.Range(0, typingSounds.Length)]);
            if (!debug)
            {
                yield return new WaitForSeconds(Random.Range(0.1f, 0.2f));
            }
        }
    }

    private IEnumerator ShowText3(string text, TextMeshProUGUI obj)
    {
        obj.text = "";
        int index = 0;

        computerTypingSound.volume = 0.5f;
        while (index <= text.Length)
        {
            obj.text = text.Substring(0, index);
            index++;
            // Yields only when index is a multiple of 3, giving about three characters per frame.
            // With debug set it never yields.
            if (!debug && index % 3 == 0)
            {
                yield return new WaitForEndOfFrame();
            }
        }
        computerTypingSound.volume = 0;
    }

    /// <summary>
    /// Not gated by debug, so the controls always type at 0.01 seconds per step. A newer call bumps
    /// controlsId, and this one then exits at its next check.
    /// </summary>
    private IEnumerator ShowControls(string text)
    {
        controlsId++;
        int thisControlsId = controlsId;
        controlsText.text = "";
        int index = 0;

        while (index <= text.Length)
        {
            if (controlsId != thisControlsId)
            {
                break;
            }
            controlsText.text = text.Substring(0, index);
            index++;
            yield return new WaitForSeconds(0.01f);
        }
    }

    private void PlayErrorSound()
    {
        audioSource.PlayOneShot(errorSound);
    }

    private void PlayGoodSound()
    {
        audioSource.PlayOneShot(goodSound);
    }

    /// <summary>
    /// Forces layout updates so movement made earlier in the same frame counts. Each rect is
    /// treated as an axis-aligned box spanning world corners 0 and 2, the bottom-left and
    /// top-right. Rect.Overlaps is strict, so boxes that only touch at an edge do not count.
    /// </summary>
    private bool RectOverlaps(RectTransform rectTrans1, RectTransform rectTrans2)
    {
        rectTrans1.ForceUpdateRectTransforms();
        rectTrans2.ForceUpdateRectTransforms();
        Vector3[] cornersA = new Vector3[4];
        Vector3[] cornersB = new Vector3[4];

        rectTrans1.GetWorldCorners(cornersA);
        Rect rectA = new Rect();
        rectA.xMin = cornersA[0].x;
        rectA.yMin = cornersA[0].y;
        rectA.xMax = cornersA[2].x;
        rectA.yMax = cornersA[2].y;

        rectTrans2.GetWorldCorners(cornersB);
        Rect rectB = new Rect();
        rectB.xMin = cornersB[0].x;
        rectB.yMin = cornersB[0].y;
        rectB.xMax = cornersB[2].x;
        rectB.yMax = cornersB[2].y;

        return rectA.Overlaps(rectB);
    }

    public void Twitter()
    {
        Application.OpenURL("https://twitter.com/SampleStudio");
    }

    private string GetPlayerInputPostFix()
    {
        // Integer-truncates five times the elapsed seconds and shows the cursor on even values.
        // For example, at 1.0 seconds the value 5 gives "", and at 1.25 seconds the value 6 gives
        // "_".
        if (((int)(Time.realtimeSinceStartup * 5)) % 2 == 0) //Doing math to get a flash effect at 2.5 hz.
        {
            return "_";
        }
        return "";
    }
}
