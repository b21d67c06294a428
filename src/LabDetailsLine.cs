/*
 * A name/value row: the name is localized and followed by a colon, and the value is shown as
 * given.
 */
using UnityEngine;
using UnityEngine.UI;

public class LabDetailsLine : MonoBehaviour
{
	public Text text;
	public Text value;
	
	public Color32 nameColor;
	public Color32 valueColor;
	
	public void Init(string name, string val)
	{
		text.supportRichText = true;
		text.text = Localization.Get(name) + ":";
		value.text = val;
	}
}
