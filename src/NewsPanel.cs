/*
 * Shows the news list for the current language and tracks which items the player has read. OnStart
 * loads read ids from PlayerPrefs, then builds the list from the static NewsHolder, downloading
 * the "news" bundle first if it is not held yet. Init fills the list, shows the first usable item,
 * moves the left menu depending on whether any news exists and sets the unread count. Show
 * displays an item and records it as read.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NewsPanel : MonoBehaviour, IAwakeable
{
    public GameObject newsButton;
    public RectTransform leftMenu;
    public float leftNoNews;
    public float leftWithNews;
    public Text newNewsCount;

    public NewsPanelObject prefab;
    public Transform listContainer;
    public GameObject loading;
    public GameObject noNewsMsg;
    public Text title;
    public Text text;
    public Image image;

    /// <summary>
    /// Static, so a later panel instance reuses the loaded bundle without downloading it again.
    /// </summary>
    private static NewsHolder bundle;
    /// <summary>
    /// Ids of read news, saved as a comma-separated string under "read_news".
    /// </summary>
    private List<int> ids = new List<int>();

    public void OnAwake()
    {
    }
    public void OnStart()
    {
        var str = PlayerPrefs.GetString("read_news", string.Empty);
        var splits = str.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
        foreach (var s in splits)
        {
            ids.Add(s.ToInt(0));
        }

        if (!bundle)
        {
            if (loading)
                loading.SetActive(true);

            // Init runs from OnNewsLoaded when the bundle arrives; on the Resources path, the
            // callback may run before this method returns.
            BundlesManager.Load<NewsHolder>("news", OnNewsLoaded);
        }
        else
        {
            Init();
        }
    }

    private void OnNewsLoaded(NewsHolder news)
    {
        if (loading)
            loading.SetActive(false);

        bundle = news;
        Init();
    }

    private void Init()
    {
        // Old entries are cleared first, so calling Init again does not duplicate them; with no
        // bundle, the list stays empty and the layout is left unchanged.
        listContainer.RemoveChildren();
        if (!bundle)
            return;

        var oneUsed = false;
        var count = 0;
        // Despite its name, this ends up as the smallest id among usable items; for example,
        // usable ids 5, 7 and 9 give 5. It stays -1 when nothing is usable.
        var lastId = -1;
        for (int i = 0; i < bundle.list.Count; i++)
        {
            if (bundle.list[i].UsableForLang(Localization.CurrentLang))
            {
                noNewsMsg.SetActive(false);
                var newObj = CWUtils.Instantiate(prefab, listContainer, true, true, true);
                newObj.Init(i, bundle.list[i], Show);

                if (lastId < 0 || lastId > bundle.list[i].id)
                    lastId = bundle.list[i].id;

                if (!ids.Contains(bundle.list[i].id))
                    count++;

                if (!oneUsed)
                {
                    oneUsed = true;
                    // Showing the first usable item marks it read, but it was already counted as
                    // unread just above, so it still adds to the count set at the end.
                    Show(i);
                }
            }
        }

        newsButton.SetActive(oneUsed);
        if (oneUsed)
        {
            leftMenu.anchoredPosition = new Vector3(leftMenu.anchoredPosition.x, leftWithNews);
        }
        else
        {
            leftMenu.anchoredPosition = new Vector3(leftMenu.anchoredPosition.x, leftNoNews);
        }

        // Drops read ids below the smallest listed id; the i-- keeps the loop from skipping the
        // element shifted into slot i. Example: read ids 3, 5, 8 with lastId 5 leave 5, 8, and
        // with lastId -1 nothing is removed.
        for (int i = 0; i < ids.Count; i++)
        {
            if (ids[i] < lastId)
            {
                ids.RemoveAt(i);
                i--;
            }
        }

        SaveIds();
        if (count > 0)
        {
            newNewsCount.text = count.ToString();
        }
        else
        {
            newNewsCount.text = string.Empty;
        }
    }

    /// <summary>
    /// Writes each id followed by a comma, such as "5,8,"; the trailing comma is dropped on reading
    /// by RemoveEmptyEntries.
    /// </summary>
    private void SaveIds()
    {
        string str = string.Empty;
        foreach (var id in ids)
        {
            str += id + ",";
        }

        PlayerPrefs.SetString("read_news", str);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Returns without change when the bundle is missing or the index is past the end of the list.
    /// </summary>
    public void Show(int index)
    {
        if (!bundle)
            return;

        if (bundle.list.Count <= index)
            return;

        title.text = bundle.list[index].GetTitle(Localization.CurrentLang);
        text.text = bundle.list[index].GetDescription(Localization.CurrentLang);
        image.sprite = bundle.list[index].banner;
        // Without a banner, the image is made fully transparent rather than drawn as a blank white
        // box.
        image.color = image.sprite ? Color.white : new Color(0, 0, 0, 0);

        var newsId = bundle.list[index].id;
        if (!ids.Contains(newsId))
        {
            ids.Add(newsId);
            SaveIds();
        }

        // Viewing any item clears the unread count, even if other unread items remain.
        newNewsCount.text = string.Empty;
    }
}
