/*
 * Lists one chapter's bot trial levels page by page and keeps the player's star record. Start
 * copies Core.user["trials"] into the static stars list. It then loads the "bot_trials" JSON
 * bundle when no chapter data is held yet. Refresh rebuilds the grid for the static chapter and
 * page, spawning level items through a coroutine. The static helpers all read the current chapter,
 * and the level items and trial dialog call several of them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using UnityEngine.UI;

public class BotTrialsPanel : MonoBehaviour, IPagination
{
    public BotTrialsLevel itemPrefab;
    public Transform container;
    public int itemsPerPage;

    /// <summary>
    /// stars[c][i] is the star count of level i in chapter c; the length of each inner list is the
    /// number of cleared levels.
    /// </summary>
    public static List<List<int>> stars = new List<List<int>>();

    public static JsonData data;
    /// <summary>
    /// Null when data is missing or the chapter has no "list", since the exception is swallowed.
    /// </summary>
    public static JsonData chapterData { get { try { return data[chapter]["list"]; } catch { } return null; } }
    public static int chapter;
    public static int page;

    public Localization chapterTitle;
    public Button prevChapter;
    public Button nextChapter;
    Coroutine filling;

    int IPagination.CurrentPage()
    {
        // page is zero-based here and one-based in the pagination interface.
        return 1 + page;
    }

    int IPagination.PagesCount()
    {
        // 13 levels at 6 per page gives ceil(2.17) = 3 pages.
        return chapterData == null ? 1 : Mathf.CeilToInt(chapterData.Count / (float)itemsPerPage);
    }

    void IPagination.SetPage(int page)
    {
        BotTrialsPanel.page = page - 1;
        Refresh();
    }

    public void ChangeChapter(int step)
    {
        if (data == null) return;

        // Clamped to the chapters in data; the page resets so it can't point past the new
        // chapter's end.
        chapter = Mathf.Clamp(chapter + step, 0, data.Count - 1);
        page = 0;
        Refresh();
    }

    void Start()
    {
        // Rebuilt from Core.user each time, which SetStars keeps in step.
        stars = new List<List<int>>();
        for (int i = 0; i < Core.user["trials"].Count; i++)
        {
            stars.Add(new List<int>());
            for (int j = 0; j < Core.user["trials"][i].Count; j++)
            {
                stars[i].Add(CWUtils.ToInt(Core.user["trials"][i][j]));
            }
        }

        if (chapterData == null)
        {
            Gui.Loading(true, "loading");
            BundlesManager.Load<TextAsset>("bot_trials", OnLoaded);
        }
        else
        {
            Refresh();
        }
    }

    void OnLoaded(TextAsset text)
    {
        Gui.Loading(false, "loading");

        if (text)
        {
            data = JsonMapper.ToObject(text.text);
        }
        else
        {
            // A failed load leaves data null; Refresh then only sets the chapter title.
            data = null;
        }

        Refresh();
    }

    void Refresh()
    {
        container.RemoveChildren();

        chapterTitle.SetPhrase("trial_chapter_" + (chapter + 1));

        if (data == null) return;

        prevChapter.gameObject.SetActive(chapter > 0);
        nextChapter.gameObject.SetActive(chapter < data.Count - 1);

        if (chapterData == null) return;

        // Stops an unfinished fill so two coroutines don't add items to the same cleared
        // container.
        if (filling != null) StopCoroutine(filling);
        filling = StartCoroutine(FillPage());
    }

    IEnumerator FillPage()
    {
        if (chapterData != null)
        {
            // Page 1 at 6 per page covers indexes 6 to 11, cut short at the chapter's level count.
            for (int i = page * itemsPerPage; i < chapterData.Count && i < (page + 1) * itemsPerPage; i++)
            {
                var btl = CWUtils.Instantiate<BotTrialsLevel>(itemPrefab, container, true, true);
                btl.Init(i);
                // The short wait spreads item creation over several frames.
                yield return new WaitForSeconds(0.02f);
            }
        }
    }

    public static bool IsScored(int index, int star)
    {
        // True when playing with this star count would add to the record: the chapter has no
        // record, the level is the next one, or its stored stars are fewer. Locked levels give
        // false.
        if (stars.Count <= chapter) return true;

        if (stars[chapter].Count == index)
        {
            return true;
        }
        else if (stars[chapter].Count > index)
        {
            return stars[chapter][index] < star;
        }

        return false;
    }

    public static int GetStars(int index)
    {
        // Unplayed and locked levels count as 0 stars.
        if (stars.Count <= chapter) return 0;

        if (stars[chapter].Count == index)
        {
            return 0;
        }
        else if (stars[chapter].Count > index)
        {
            return stars[chapter][index];
        }

        return 0;

    }

    public static void SetStars(int index, int star)
    {
        try
        {
            // Pads empty chapters so the current chapter can be indexed.
            while (stars.Count <= chapter)
            {
                stars.Add(new List<int>());
            }

            // Only the next level can be appended; an index past it changes nothing but still
            // rewrites the user data.
            if (stars[chapter].Count == index)
            {
                stars[chapter].Add(star);
            }
            else if (stars[chapter].Count > index)
            {
                stars[chapter][index] = star;
            }

            JsonData input = new JsonData();

            for (int i = 0; i < stars.Count; i++)
            {
                input.Add(new JsonData());
                // Forces array type so a chapter with no results still becomes an empty array.
                input[i].SetJsonType(JsonType.Array);

                foreach (int trialStars in stars[i])
                {
                    input[i].Add(trialStars);
                }
            }

            Core.user["trials"] = input;
        }
        catch
        {
            // Any failure is rethrown with the index and star, replacing the first exception.
            throw new Exception(string.Format("BotTrialsPanel.SetStars index:'{0} star:{1}'", index, star));
        }
    }

    public static int GetBounty(int index, out bool isGold, int stars)
    {
        try
        {
            // Only stars beyond those already earned pay; earning 3 after 1 pays for 2.
            var newStars = Mathf.Max(0, stars - GetStars(index));
            // Lookup order is the trial's gold "g", its silver "s", then the global gold and
            // silver values.
            if (chapterData[index].ContainsKey("g"))
            {
                isGold = true;
                return CWUtils.ToInt(chapterData[index]["g"]) * newStars;
            }
            else if (chapterData[index].ContainsKey("s"))
            {
                isGold = false;
                return CWUtils.ToInt(chapterData[index]["s"]) * newStars;
            }
            else if (GameSettings.BotTrialsBounty.ContainsKey("g"))
            {
                isGold = true;
                return CWUtils.ToInt(GameSettings.BotTrialsBounty["g"]) * newStars;
            }
            else if (GameSettings.BotTrialsBounty.ContainsKey("s"))
            {
                isGold = false;
                return CWUtils.ToInt(GameSettings.BotTrialsBounty["s"]) * newStars;
            }
        }
        catch { }
        
        // No price found, or an error, gives 0 silver.
        isGold = false;

        return 0;
    }

    public static string GetImageName(int index)
    {
        try
        {
            // Null when the trial has no "i" entry or the chapter data is missing.
            return chapterData[index]["i"].ToString();
        }
        catch { }

        return null;
    }
}
