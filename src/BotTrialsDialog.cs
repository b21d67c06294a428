/*
 * Shows a typewriter-style story dialog before and after a bot trial match. Its text comes from
 * localization keys built from the chapter and trial numbers. Init and ShowEndMessage are static
 * entry points that work through the single instance stored in OnAwake. Each sets the text,
 * activates the object, may load an image, and starts a repeating Print that reveals one more
 * character per tick. Continue either jumps to the full text or, once all of it is shown, hides
 * the dialog and hands control back to MatchController. When a trial has no matching text key, the
 * dialog is skipped and MatchController is called directly.
 */
using UnityEngine;
using UnityEngine.UI;

public class BotTrialsDialog : MonoBehaviour, IAwakeable
{
    public Button button;
    public Text title;
    public Text speech;
    public Image image;
    /// <summary>
    /// Set in OnAwake; the static entry points do nothing while it is unset or destroyed.
    /// </summary>
    private static BotTrialsDialog self;

    /// <summary>
    /// One-based forms of the zero-based trial index and chapter; trialsIndex 2 in chapter 0 builds
    /// keys ending in "_1_3".
    /// </summary>
    static int currentIndex { get { return MatchController.trialsIndex + 1; } }
    static int currentChapter { get { return BotTrialsPanel.chapter + 1; } }

    private bool isWinner;

    public void OnAwake()
    {
        self = this;
    }

    public void OnStart()
    {

    }

    /// <summary>
    /// Seconds between revealed characters.
    /// </summary>
    public float printRate = 0.2f;
    /// <summary>
    /// Count of characters shown; it starts at 1 so the first Print already shows one character.
    /// </summary>
    private int currentSymbol = 1;
    string printingText = string.Empty;

    public static void Init()
    {
        if (!self) return;

        // With no intro text for this trial, the dialog stays hidden and the match timer starts at
        // once.
        if (!Localization.ContainsKey("trial_text_" + currentChapter + "_" + currentIndex))
        {
            MatchController.StartTimer();
            return;
        }

        self.printingText = Localization.Get("trial_text_" + currentChapter + "_" + currentIndex);

        self.currentSymbol = 1;
        self.gameObject.SetActive(true);

        if (Localization.ContainsKey("trial_title_" + currentChapter + "_" + currentIndex))
        {
            self.title.text = Localization.Get("trial_title_" + currentChapter + "_" + currentIndex);
        }
        else
        {
            // Fallback title such as the default title plus " 3" for the third trial.
            self.title.text = Localization.Get("trial_def_title") + " " + currentIndex;
        }

        string imageName = BotTrialsPanel.GetImageName(MatchController.trialsIndex);
        if (!string.IsNullOrEmpty(imageName))
        {
            // Printing waits for the sprite; OnImageLoaded starts it.
            Gui.Loading(true, "loading");
            BundlesManager.Load<Sprite>(imageName, self.OnImageLoaded);
        }
        else
        {
            self.image.gameObject.SetActive(false);

            self.InvokeRepeating("Print", 0, self.printRate);
        }
    }

    void OnImageLoaded(Sprite sprite)
    {
        // A missing sprite only hides the image; printing still starts.
        if (!sprite)
        {
            image.gameObject.SetActive(false);
        }
        else
        {
            image.sprite = sprite;
        }

        InvokeRepeating("Print", 0, printRate);

        Gui.Loading(false, "loading");
    }

    public static void ShowEndMessage(bool isWinner)
    {
        if (!self) return;

        // Losses and trials without end text skip the dialog and go straight to the result
        // message.
        if (!isWinner || !Localization.ContainsKey("trial_end_" + currentChapter + "_" + currentIndex))
        {
            MatchController.ShowMessage(isWinner);
            return;
        }

        // Kept so Continue can pass the same result to ShowMessage later.
        self.isWinner = isWinner;

        self.printingText = Localization.Get("trial_end_" + currentChapter + "_" + currentIndex);

        self.currentSymbol = 1;
        self.gameObject.SetActive(true);

        string imageName = BotTrialsPanel.GetImageName(MatchController.trialsIndex);
        if (!string.IsNullOrEmpty(imageName))
        {
            BundlesManager.Load<Sprite>(imageName, self.OnImageLoaded);
            // Shows the image at once if a sprite from an earlier load is still set.
            self.image.gameObject.SetActive(self.image.sprite);
        }
        else
        {
            self.image.gameObject.SetActive(false);

            // With an image, OnImageLoaded starts Print.
            self.InvokeRepeating("Print", 0, self.printRate);
        }
    }

    void Print()
    {
        // The clamp keeps Substring in range: for "Hi", symbol 1 shows "H", symbol 2 shows "Hi",
        // then symbol becomes 3, which is past the length, so the repeat stops.
        speech.text = printingText.Substring(0, Mathf.Clamp(currentSymbol, 0, printingText.Length));

        currentSymbol++;

        if (currentSymbol > printingText.Length)
        {
            CancelInvoke("Print");
        }
    }

    public void Continue()
    {
        // The text is fully printed once currentSymbol has passed its length.
        if (currentSymbol > printingText.Length)
        {
            gameObject.SetActive(false);

            // An ended match means this was the end message; otherwise it was the intro and play
            // begins.
            if (MatchController.self.state == MatchState.Ended)
            {
                MatchController.ShowMessage(isWinner);
            }
            else
            {
                MatchController.StartTimer();
            }
        }
        else
        {
            // Skipping: Print shows the whole text and pushes currentSymbol past the length, so
            // the next Continue closes the dialog.
            currentSymbol = printingText.Length;
            CancelInvoke("Print");
            Print();
        }
    }
}
