/*
 * Slides between tabs inside a panel. ShowTab places the new tab one panel width to one side, and
 * Update moves the old tab out and the new one in at width / switchTime per second, then hides the
 * old tab. active and next are equal when idle and differ while a slide runs; a request made
 * during a slide is kept in queueTab and replayed when the slide ends.
 */
using UnityEngine;
using System.Collections.Generic;

public class TabsScroller : MonoBehaviour
{
    /// <summary>
    /// Direction rules are checked in the order moveDirectly, moveRandom, movePingPong; if none is
    /// set, moveLeft keeps its current value.
    /// </summary>
    public bool moveRandom;
    public bool movePingPong;

    public float switchTime = 0.2f;
    public bool moveLeft = true;
    public bool moveDirectly = true;

    public List<RectTransform> tabs;

    /// <summary>
    /// Index of the shown tab, where -1 means none; the value set in the inspector picks the first
    /// tab at Start.
    /// </summary>
    public int active = -1;
    private int next = -1;

    /// <summary>
    /// Only the latest request made during a slide is kept.
    /// </summary>
    private int queueTab = -1;

    private float width;
    private float speed;

    void Start()
    {
        // Width is read once, so resizing the panel later does not change the slide distance.
        width = GetComponent<RectTransform>().rect.width;
        for (int i = 0; i < tabs.Count; i++)
        {
            if (tabs[i])
                tabs[i].gameObject.SetActive(false);
        }
        // active is reset so that ShowTab takes its instant path; an out-of-range starting value
        // leaves every tab hidden.
        int firstActive = active;
        active = -1;
        ShowTab(firstActive);
    }

    public void ShowTab(int tab)
    {
        if (tab >= 0 && tab < tabs.Count)
        {
            queueTab = -1;

            // An inactive object gets no Update, so a slide could never finish; the tab is
            // switched instantly, hiding a tab that was sliding in.
            if (!gameObject.activeInHierarchy)
            {
                if (active >= 0 && tabs[active])
                    tabs[active].gameObject.SetActive(false);
                if (next >= 0 && tabs[next])
                    tabs[next].gameObject.SetActive(false);
                active = -1;
            }

            if (active < 0)
            {
                active = tab;
                tabs[active].gameObject.SetActive(true);
                tabs[active].anchoredPosition = Vector2.zero;
                next = active;
            }
            else if (active != next)
            {
                queueTab = tab;
                return;
            }
            else if (active != tab)
            {
                // Example: width 800 and switchTime 0.2 give 4000 per second, so the slide takes
                // 0.2 s.
                speed = width / switchTime;
                next = tab;

                if (moveDirectly)
                {
                    // Example: going from tab 0 to tab 2 sets moveLeft, so tab 2 starts at +width
                    // and slides left while tab 0 exits to -width.
                    moveLeft = next > active;
                } else if (moveRandom)
                {
                    moveLeft = Random.value > 0.5f;
                }
                else if(movePingPong)
                {
                    moveLeft = !moveLeft;
                }

                tabs[next].gameObject.SetActive(true);
                tabs[next].anchoredPosition = new Vector2(moveLeft ? width : -width, 0);
            }
        }
    }

    void Update()
    {
        if (active >= 0 && next >= 0 && active != next)
        {
            tabs[active].anchoredPosition = Vector2.MoveTowards(tabs[active].anchoredPosition, new Vector2(moveLeft ? -width : width, 0), Time.deltaTime * speed);
            tabs[next].anchoredPosition = Vector2.MoveTowards(tabs[next].anchoredPosition, new Vector2(0, 0), Time.deltaTime * speed);
            // MoveTowards lands exactly on its target, so the exact comparison with zero ends the
            // slide.
            if (tabs[next].anchoredPosition == Vector2.zero)
            {
                tabs[active].gameObject.SetActive(false);
                active = next;
                // The queued tab is replayed now that active equals next; ShowTab clears queueTab
                // first.
                if (queueTab >= 0)
                    ShowTab(queueTab);
            }
        }
    }
}
