/*
 * A button in the phrases menu that shows a localized emotion label and sends its phrase through
 * PhrasesMenu.Talk when clicked.
 */
using UnityEngine;

public class PhraseButton : MonoBehaviour
{
	public Localization text;

	private Driver.Phrase phrase;
	private Driver driver;

	public void Init(Driver.Phrase phrase, Driver driver)
	{
		this.driver = driver;
		this.phrase = phrase;

		text.SetPhrase(phrase.emotion.ToString());
	}

	public void Click()
	{
		// Laugh sends a random laugh key from the driver instead of the phrase's own key.
		if (phrase.emotion == Driver.Emotion.Laugh)
			PhrasesMenu.Talk(driver.GetRandomLaught().key);
		else
			PhrasesMenu.Talk(phrase.key);
	}
}
