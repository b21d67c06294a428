/*
 * Lists the available Photon cloud regions with their online player counts. Open stores the
 * instance for static calls and asks the server for online info on all regions. OnGetOnline then
 * builds one RegionPanel per region, skipping "none", and keeps them in list. The static Refresh
 * and SetLoading let other code update the switch buttons and toggle the loading marker.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class RegionsWindow : MonoBehaviour
{
    public RegionPanel regionPrefab;
    public Transform grid;
    public GameObject loading;
    public List<RegionPanel> list = new List<RegionPanel>();
    static RegionsWindow self;

    public void Open()
    {
        self = this;
        // With no region list known yet, nothing is requested and the window stays closed.
        if (PhotonNetwork.networkingPeer.AvailableRegions == null) return;

        Gui.Loading(true, "loading");
        JsonData query = new JsonData();
        query["all"] = 1;
        PHP.Request(PHPAction.UpdateOnlineInfo, query, OnGetOnline, false);
    }

    /// <summary>
    /// The window may be destroyed before the reply comes; Unity's overloaded bool check on this
    /// stops the handler then, once the loading overlay is hidden.
    /// </summary>
    void OnGetOnline(JsonData responce)
    {
        Gui.Loading(false, "loading");

        if (!this) return;

        grid.RemoveChildren();
        list.Clear();

        if (PHP.IsSuccess(responce, true))
        {
            foreach (Region r in PhotonNetwork.networkingPeer.AvailableRegions)
            {
                if (r.Code != CloudRegionCode.none)
                {
                    RegionPanel panel = CWUtils.Instantiate<RegionPanel>(regionPrefab, grid, true, true);
                    int online = 0;
                    // An empty "online" map leaves every count at 0; keys are lowercase region
                    // codes, so region EU reads "eu".
                    if (responce["online"].Count > 0)
                    {
                        string code = r.Code.ToString().ToLower();
                        online = responce["online"].ContainsKey(code) ? CWUtils.ToInt(responce["online"][code]) : 0;
                    }
                    panel.Init(r, online);
                    list.Add(panel);
                }
            }
        }

        // The window opens even when the request fails, then with an empty grid.
        gameObject.SetActive(true);
    }

    public static void Refresh()
    {
        if (self != null)
        {
            if (self.list.Count > 0)
            {
                foreach (RegionPanel item in self.list)
                {
                    item.Refresh();
                }
            }

            // Refresh also clears the loading marker set by SetLoading.
            self.loading.SetActive(false);
        }
    }

    public static void SetLoading()
    {
        if (self != null)
        {
            self.loading.SetActive(true);
        }
    }
}
