/*
 * Shows one news entry's icon and title in the list, and reports its index back to the panel when
 * clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewsPanelObject : MonoBehaviour
{
    public Text title;
    public Image icon;
    public void Init(int index, NewsHolder.NewsObject news, System.Action<int> callback)
    {
        this.callback = callback;
        this.index = index;
        icon.sprite = news.icon;
        title.text = news.GetTitle(Localization.CurrentLang);
    }

    private System.Action<int> callback;
    private int index;
    /// <summary>
    /// Passes back the position in the holder's list, not the news id.
    /// </summary>
    public void OnPointerClick()
    {
        if (callback != null)
            callback(index);
    }
}
