/*
 * Opens the bot match difficulty chooser and starts the match. Open and Select both refuse while
 * in a Photon room or while the car is unfinished. Open fills in the silver reward for each
 * difficulty. Select sets MatchController's bot flag and difficulty, then loads the "War" scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class BotsWindow : MonoBehaviour
{
    public Text easy;
    public Text normal;
    public Text hard;

    public void Open()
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

        easy.text = GameSettings.SilverForEasy.ToString();
        normal.text = GameSettings.SilverForNormal.ToString();
        hard.text = GameSettings.SilverForHard.ToString();

        gameObject.SetActive(true);
    }

    public void Select(int i)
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

        Resources.UnloadUnusedAssets();
        Gui.Loading(true);

        MatchController.matchWithBot = true;
        // The button's integer is cast straight to the enum, so button order has to follow the
        // difficulty values.
        MatchController.difficulty = (AIController.Difficulty)i;
        UnityEngine.SceneManagement.SceneManager.LoadScene("War");
    }
}
