/*
 * On click, opens the URL set for the current localization language, with one string field for
 * each of the codes ru, en, ch and kor.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class LinkByLang : MonoBehaviour, IPointerClickHandler
{
    public string ru;
    public string en;
    public string ch;
    public string kor;

    public void OnPointerClick(PointerEventData eventData)
    {
        // A language outside the four cases, or an empty URL for the current one, makes the click
        // do nothing.
        switch (Localization.CurrentLang)
        {
            case "ru":
                if (!string.IsNullOrEmpty(ru))
                    Application.OpenURL(ru);
                break;
            case "en":
                if (!string.IsNullOrEmpty(en))
                    Application.OpenURL(en);
                break;
            case "ch":
                if (!string.IsNullOrEmpty(ch))
                    Application.OpenURL(ch);
                break;
            case "kor":
                if (!string.IsNullOrEmpty(kor))
                    Application.OpenURL(kor);
                break;
        }
    }
}
