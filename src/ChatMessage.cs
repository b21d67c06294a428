/*
 * Fills one chat bubble with its text and formatted time. For messages from the other user, it
 * mirrors the background horizontally, swaps the left and right padding, and applies the
 * other-user color.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatMessage : MonoBehaviour
{
    public Color color;
    public Text text;
    public Text time;
    public Image backgound;
    public VerticalLayoutGroup layoutGroup;

    public void Init(string message, bool mine, int time)
    {
        text.text = message;
        backgound.rectTransform.localScale = new Vector3(mine ? 1 : -1, 1, 1);
        layoutGroup.padding = new RectOffset(mine ? layoutGroup.padding.left : layoutGroup.padding.right, mine ? layoutGroup.padding.right : layoutGroup.padding.left, layoutGroup.padding.top, layoutGroup.padding.bottom);
        this.time.text = CWUtils.FormatDateTime(CWUtils.DateTimeFromTimestamp(time));
        if (!mine)
            backgound.color = color;
    }
}
