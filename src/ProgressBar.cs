/*
 * Sizes a UI Image inside a RectTransform so its width shows where a value sits between a minimum
 * and maximum. Setting Value, Min, Max or all three through SetValues recomputes the width via
 * Recount. Direction moves the image's anchors and flips its horizontal scale, and Awake reapplies
 * the serialized direction.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour 
{
	public enum ProgressBarDirection{LeftToRight,RightToLeft}



	public RectTransform area;
    public Image handler;
	
	[HideInInspector][SerializeField]
	private ProgressBarDirection direction;

    [HideInInspector]
	[SerializeField]
	private float value;

	[HideInInspector]
	[SerializeField]
	private float min;

	[HideInInspector]
	[SerializeField]
	private float max = 1;

	public ProgressBarDirection Direction{
		get{return direction;}
		set{
			direction = value;
            // Right-to-left anchors the handler at the bottom-right corner and mirrors it with an
            // x scale of -1.
            handler.rectTransform.anchorMin = (direction == ProgressBarDirection.LeftToRight) ? Vector2.zero : Vector2.right;
            handler.rectTransform.anchorMax = (direction == ProgressBarDirection.LeftToRight) ? Vector2.zero : Vector2.right;
            handler.rectTransform.localScale = (direction == ProgressBarDirection.LeftToRight) ? Vector3.one : new Vector3(-1, 1, 1);
		}
	}

	public float Value{
		get{return value;}
		set{
			this.value = value;
			Recount();
		}
	}
	public float Min{
		get{return min;}
		set{
			min = value;
			Recount();
		}
	}
	public float Max{
		get{return max;}
		set{
			max = value;
			Recount();
		}
	}

    void Awake()
    {
        Direction = direction;
    }

    public void DelayedRecount( float time = 0.5f)
    {
        // Invoke finds Recount by name, so renaming that method breaks this call.
        Invoke("Recount", time);
    }

	public void SetValues(float min , float max , float value)
	{
		this.min = min;
		this.max = max;
		this.value = value;
		Recount();
	}

	public void Recount()
    {
        // With min 0 and max 10, a value of 15 clamps to 10 and fills the area, while 2.5 gives a
        // quarter of the area's width.
        float clampValue = Mathf.Clamp(Value, Min, Max) - Min;
        float clampRange = Max - Min;
		if (handler)
        {
			// Equal Min and Max would divide by zero, so the full width is used instead.
			if (clampRange != 0)
            {
				handler.rectTransform.sizeDelta = new Vector2(area.rect.width * (clampValue / clampRange) , area.rect.height);
			}
			else
            {
				handler.rectTransform.sizeDelta = new Vector2(area.rect.width, area.rect.height);
			}
		}
	}
}
