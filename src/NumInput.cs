/*
 * Backs a numeric input field with up and down buttons and keeps the text within min and max; each
 * method reparses the field's text instead of storing a number.
 */
using UnityEngine;
using UnityEngine.UI;

public class NumInput : MonoBehaviour
{
    public int min;
    public int max;
    public InputField input;
    public Button up;
    public Button down;

    public int Value
    {
        get
        {
            // Empty or unparsable text reads as 0, because TryParse leaves 0 on failure; Value
            // itself does not clamp.
            int value = 0;
            int.TryParse(input.text, out value);
            return value;
        }
    }

    public void Up()
    {
        int value = 0;
        int.TryParse(input.text, out value);
        // Example: text "7" with max 7 stays 7; text "abc" with min 1 becomes 1.
        value = Mathf.Clamp(value + 1, min, max);
        input.text = value.ToString();
    }

    public void Down()
    {
        int value = 0;
        int.TryParse(input.text, out value);
        value = Mathf.Clamp(value - 1, min, max);
        input.text = value.ToString();
    }

    public void OnChange()
    {
        int value = 0;
        int.TryParse(input.text, out value);
        int clamped = Mathf.Clamp(value, min, max);
        // The text is rewritten only when clamping changed the number, so unparsable text stays as
        // typed whenever 0 lies inside the range.
        if (value != clamped)
            input.text = clamped.ToString();
    }
}
