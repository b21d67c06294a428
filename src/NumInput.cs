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
            int v = 0;
            // Text that is not a number reads as 0.
            int.TryParse(input.text, out v);
            return v;
        }
    }

    public void Up()
    {
        int v = 0;
        int.TryParse(input.text, out v);
        // Stepping past the limits stays at min or max.
        v = Mathf.Clamp(v + 1, min, max);
        input.text = v.ToString();
    }

    public void Down()
    {
        int v = 0;
        int.TryParse(input.text, out v);
        v = Mathf.Clamp(v - 1, min, max);
        input.text = v.ToString();
    }

    /// <summary>
    /// Corrects typed text that is out of range; unparsable text becomes 0 and is then clamped.
    /// </summary>
    public void OnChange()
    {
        int v = 0;
        int.TryParse(input.text, out v);
        int validate = Mathf.Clamp(v, min, max);
        if (v != validate)
            input.text = validate.ToString();
    }
}
