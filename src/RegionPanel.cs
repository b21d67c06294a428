/*
 * One row in the region list, showing a Photon cloud region's name, ping and player count. Its
 * switch button is hidden for the region already in use. Switch refuses while in a room, and
 * Refresh re-checks the button against the current region.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class RegionPanel : MonoBehaviour
{
    public Localization region;
    public Text online;
    public Text ping;
    public Button switchBtn;
    /// <summary>
    /// Kept so Switch and Refresh work after Init.
    /// </summary>
    CloudRegionCode code;

    public void Init(Region cloudRegion, int players)
    {
        code = cloudRegion.Code;

        region.SetPhrase(cloudRegion.Code.ToString());
        ping.text = cloudRegion.Ping.ToString();
        online.text = players.ToString();

        switchBtn.gameObject.SetActive(BattlesList.CloudRegion != cloudRegion.Code);
    }

    public void Switch()
    {
        if (PhotonNetwork.room != null)
        {
            ConfirmPanel.Show(Localization.Get("er_switch_region_in_batlle"));
            return;
        }

        BattlesList.ChangeRegion(code, false);
    }

    public void Refresh()
    {
        switchBtn.gameObject.SetActive(BattlesList.CloudRegion != code);
    }
}
