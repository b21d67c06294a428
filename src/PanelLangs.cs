/*
 * Lets the player pick an interface language from Localization.langs, cycling a flag image and
 * applying each language as it is shown. Init opens the panel through the static instance
 * registered in OnAwake; Select closes it and tells Core the choice is made.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelLangs : MonoBehaviour, IAwakeable
{
	public Image image;

	private static PanelLangs self;
	/// <summary>
	/// Starts at -1 so the first Next in Init lands on index 0.
	/// </summary>
	private int index = -1;

	public void OnAwake()
	{
		self = this;
	}

	public void OnStart()
	{

	}

	public static void Init()
	{
		if (self)
		{
			// With no languages, a message appears and the panel stays closed.
			if (Localization.langs.Count == 0)
			{
				ConfirmPanel.Show("No langs found in localization file");
				return;
			}

			self.Next();
			self.gameObject.SetActive(true);
		}
	}

	public void Next()
	{
		self.index++;
		// Wraps past the last language back to the first; Prev wraps the other way.
		if (index >= Localization.langs.Count)
			index = 0;
		
		image.sprite = Resources.Load<Sprite>("Langs/" + Localization.langs[index]);
		Localization.SetLang(Localization.langs[index]);
	}

	public void Prev()
	{
		self.index--;
		if (index < 0)
			index = Localization.langs.Count - 1;

		image.sprite = Resources.Load<Sprite>("Langs/" + Localization.langs[index]);
		Localization.SetLang(Localization.langs[index]);
	}

	public void Select()
	{
		// Applies the current language once more before closing.
		Localization.SetLang(Localization.langs[index]);
		gameObject.SetActive(false);

		Core.OnLangSelected();
	}
}
