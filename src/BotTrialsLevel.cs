/*
 * One level button in the trial grid. Init reads the current chapter's saved star list from
 * BotTrialsPanel. The level whose index equals the number of recorded results is the next playable
 * one. Lower indexes are cleared and show their stars, and higher ones stay locked. In a chapter
 * with no record, only level 0 is open. Click checks that the player is not in a room, the car is
 * finished and its rating equals the chapter's "l" value, then fills MatchController's trial
 * fields and loads the "War" scene.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class BotTrialsLevel : MonoBehaviour
{
    public Text num;
    public Text bounty;
    public Image silver;
    public Image gold;
    public Image open;
    public Image clear;
    public GameObject star1;
    public GameObject star2;
    public GameObject star3;
    /// <summary>
    /// Stars already earned on this level; set only for cleared levels.
    /// </summary>
    public int stars;

    int index;
    /// <summary>
    /// Locked levels ignore Click and show no bounty.
    /// </summary>
    bool isOpen;

    public void Init(int index)
    {
        this.index = index;
        num.text = (index + 1).ToString();
        if (BotTrialsPanel.stars.Count > BotTrialsPanel.chapter)
        {
            if (BotTrialsPanel.stars[BotTrialsPanel.chapter].Count == index)
            {
                open.gameObject.SetActive(true);
                isOpen = true;
            }
            else if (BotTrialsPanel.stars[BotTrialsPanel.chapter].Count > index)
            {
                isOpen = true;
                clear.gameObject.SetActive(true);
                stars = BotTrialsPanel.stars[BotTrialsPanel.chapter][index];
                star1.SetActive(stars >= 1);
                star2.SetActive(stars >= 2);
                star3.SetActive(stars >= 3);
            }
        }
        else if (index == 0)
        {
            open.gameObject.SetActive(true);
            isOpen = true;
        }

        if (isOpen)
        {
            bool isGold;
            // Shows what the remaining stars up to 3 would pay; with 2 stars earned and a per-star
            // value of 10, it shows 10.
            bounty.text = BotTrialsPanel.GetBounty(index, out isGold, 3).ToString();
            bounty.gameObject.SetActive(true);
            silver.gameObject.SetActive(!isGold);
            gold.gameObject.SetActive(isGold);
        }
        else
        {
            silver.gameObject.SetActive(false);
            gold.gameObject.SetActive(false);
        }
    }

    public void Click()
    {
        if (isOpen)
        {
            if (PhotonNetwork.inRoom)
            {
                ConfirmPanel.Show(Localization.Get("test_while_bid"));
                return;
            }

            if (!Hangar.self.editingVehicle.IsFinished())
            {
                ConfirmPanel.Show(Localization.Get("car_not_finished"));
                return;
            }

            // Any failure reading the car or trial JSON shows a data error instead of starting the
            // match.
            try
            {
                if (CWUtils.ToInt(Hangar.currentCar["rating"]) != CWUtils.ToInt(BotTrialsPanel.data[BotTrialsPanel.chapter]["l"]))
                {
                    ConfirmPanel.Show(Localization.Get("bot_trial_level_error") + BotTrialsPanel.data[BotTrialsPanel.chapter]["l"]);
                    return;
                }

                MatchController.trialsIndex = index;
                // The trial's own "l" value is cast to the bot difficulty.
                MatchController.difficulty = (AIController.Difficulty)CWUtils.ToInt(BotTrialsPanel.chapterData[index]["l"]);
                MatchController.trialsCarData = BotTrialsPanel.chapterData[index]["car"];
                MatchController.matchWithBot = true;

                Gui.Loading(true);
                UnityEngine.SceneManagement.SceneManager.LoadScene("War");
            }
            catch
            {
                ConfirmPanel.Show(Localization.Get("wrong_trials_data"));
            }
        }
    }
}
