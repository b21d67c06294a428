/*
 * Shows one promotional entry (a sprite, a localized title in its own colour, and a link) in a
 * panel that slides sideways. Init fills the panel and parks it one panel-width to the right. Show
 * restarts the slide from there toward the origin, Hide slides it one width to the left, and
 * Update advances whichever motion is pending at speed units per second. CustomAdsObject is an
 * asset holding the list of entries and a duration.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class CustomAdPanel : MonoBehaviour
{
    public float speed;
    public Image image;
    public Localization text;

    CustomAd adInfo;
    bool show;
    bool hide;

    /// <summary>
    /// Width comes from the RectTransform's sizeDelta, so the cast requires this component to sit
    /// on a UI element.
    /// </summary>
    float size 
    {
        get { return ((RectTransform)transform).sizeDelta.x; }
    }

    public void Init(CustomAd adInfo)
    {
        this.adInfo = adInfo;
        image.sprite = adInfo.sprite;
        // Without a sprite the image turns fully transparent instead of drawing a white box.
        image.color = adInfo.sprite ? Color.white : new Color(0, 0, 0, 0);
        text.SetPhrase(adInfo.title);
        text.text.color = adInfo.textColor;
        transform.localPosition = new Vector3(size, 0, 0);
    }

    public void OnButtonClick()
    {
        if (adInfo != null)
        {
            // Any exception from opening the link is caught and dropped, so the click then does
            // nothing.
            try
            {
                if (!string.IsNullOrEmpty(adInfo.url))
                {
                    Application.OpenURL(adInfo.url);
                }
            }
            catch
            {
            }
        }
    }

    public void Show()
    {
        // Restarting from the right edge means a Show during a running Hide jumps back instead of
        // reversing.
        transform.localPosition = new Vector3(size, 0, 0);
        hide = false;
        show = true;
    }

    public void Hide()
    {
        hide = true;
        show = false;
    }

    void Update()
    {
        if (show)
        {
            // MoveTowards never overshoots, so the exact equality test ends the slide. For
            // example, at speed 800 and 60 fps a 400-wide panel moves about 13.3 units a frame and
            // arrives in 30 frames.
            transform.localPosition = Vector3.MoveTowards(transform.localPosition, Vector3.zero, speed * Time.deltaTime);
            if (transform.localPosition == Vector3.zero)
                show = false;
        }
        else if (hide)
        {
            transform.localPosition = Vector3.MoveTowards(transform.localPosition, new Vector3(-size, 0, 0), speed * Time.deltaTime);
            if (transform.localPosition == new Vector3(-size, 0, 0))
                hide = false;
        }
    }
}

[Serializable]
[CreateAssetMenu]
public class CustomAdsObject : ScriptableObject
{
    public float adDuration;

    [SerializeField]
    [HideInInspector]
    public List<CustomAd> list = new List<CustomAd>();
}

[Serializable]
public class CustomAd
{
    public string title;
    public Color textColor;
    public string url;
    public Sprite sprite;
}
