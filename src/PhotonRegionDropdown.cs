/*
 * Fills a dropdown with Photon cloud regions labelled with their measured pings and switches the
 * region when one is picked. Refresh adds placeholder "...." entries and then starts CheckPings.
 * CheckPings pings the regions, rebuilds the entries with millisecond values, selects the
 * preferred region and reconnects through BattlesList. isChekingPing blocks overlapping checks,
 * and pingChecked limits the automatic check in OnEnable to once per component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ExitGames.Client.Photon;

public class PhotonRegionDropdown : MonoBehaviour
{
    public Dropdown dropdown;
    public bool chekingPingOnEnable;

    private bool isChekingPing;
    private bool pingChecked;

    void OnEnable()
    {
        if (!pingChecked && chekingPingOnEnable)
        {
            Refresh();
        }
    }

    public void Refresh()
    {
        if (isChekingPing) return;
        if (PhotonNetwork.room == null)
        {
            dropdown.ClearOptions();
            if (PhotonNetwork.networkingPeer.AvailableRegions != null)
            {
                foreach(var region in PhotonNetwork.networkingPeer.AvailableRegions)
                {
                    dropdown.options.Add(new Dropdown.OptionData(Localization.Get("region_"+region.Code)+": ...."));
                }
                dropdown.value = RegionToIndex(PhotonNetwork.networkingPeer.CloudRegion);
                dropdown.captionText.text = dropdown.options[dropdown.value].text;
            }

            StartCoroutine(CheckPings());
        }
        else
        {
            ConfirmPanel.Show(Localization.Get("er_check_ping_in_batlle"));
        }
    }

    public int RegionToIndex(CloudRegionCode code)
    {
        // Codes above none shift down by one so none takes no dropdown slot. The index is the
        // option's position, so the mapping holds only if AvailableRegions lists the regions in
        // enum order without none.
        return code > CloudRegionCode.none ? ((int)code - 1) : (int)code;
    }

    public CloudRegionCode IndexToRegion(int index)
    {
        // This is the inverse: indices at or above none's value shift up by one.
        return index >= (int)CloudRegionCode.none ? (CloudRegionCode)(index + 1) : (CloudRegionCode)index;
    }

    public IEnumerator CheckPings()
    {
        Gui.Loading(true);

        pingChecked = true;
        isChekingPing = true;
       
        BattlesList.HideAllBids();
        // Without a region list, the peer reconnects to the name server so the regions exist
        // before pinging.
        if (PhotonNetwork.networkingPeer.AvailableRegions == null)
        {
            PhotonNetwork.Disconnect();
            PhotonNetwork.networkingPeer.ConnectToNameServer();
        }

        yield return PhotonHandler.SP.PingAvailableRegionsCoroutine(false);

        // Pinging leaves the peer connected, and the disconnect here is followed by
        // BattlesList.Connect below.
        PhotonNetwork.Disconnect();

        dropdown.Hide();
        dropdown.ClearOptions();
        if (PhotonNetwork.networkingPeer.AvailableRegions != null)
        {
            foreach(var region in PhotonNetwork.networkingPeer.AvailableRegions)
            {
                dropdown.options.Add(new Dropdown.OptionData(Localization.Get("region_"+region.Code)+": "+region.Ping+" ms"));
            }
            dropdown.value = RegionToIndex(PhotonHandler.BestRegionCodeInPreferences);
            dropdown.captionText.text = dropdown.options[dropdown.value].text;
        }

        BattlesList.Connect();

        isChekingPing = false;

        Gui.Loading(false);
    }

    public void ChangeServer(int index)
    {
        // This only works outside a room, and picking the current region does nothing. The
        // preference is stored before reconnecting so that Connect uses it.
        if (PhotonNetwork.room == null)
        {
            CloudRegionCode region = IndexToRegion(index);
            if (PhotonNetwork.networkingPeer.CloudRegion != region)
            {
                PhotonNetwork.Disconnect();

                PhotonHandler.BestRegionCodeInPreferences = region;
                BattlesList.Connect();
            }
        }
    }
}
