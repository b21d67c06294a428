/*
 * Builds a radial menu of phrase buttons and rate-limits the phrases sent to the match. SetPhrases
 * stores the driver and phrase list and builds the buttons, which start hidden; SetOpen and Toggle
 * show or hide them, and Talk closes the menu and sends a phrase.
 */
using System.Collections.Generic;
using UnityEngine;

public class PhrasesMenu : MonoBehaviour
{
	public PhraseButton buttonPrefab;
	public float radius;
	public Vector2 offset;
	public float talkDelayTime = 5f;

	static PhrasesMenu self;
	static List<Driver.Phrase> phrases = new List<Driver.Phrase>();
	Driver driver;
	List<PhraseButton> buttons = new List<PhraseButton>();
	bool isOpen;
	float lastTalkTime = 0;

	void Awake()
	{
		self = this;
	}

	public static void SetPhrases(List<Driver.Phrase> newPhrases, Driver driver)
	{
		self.driver = driver;
		phrases = newPhrases;
		self.Init();
	}

	[ContextMenu("Init")]
	public void Init()
	{
		Vector2 p1 = new Vector2(0, radius);
		Vector2 p2 = new Vector2(0, -radius);

		// With n phrases, t runs i/(n+1) for i = 1..n, so the ends are skipped: 3 phrases give
		// 0.25, 0.5 and 0.75.
		int count = phrases.Count + 1;

		for (int i = 1; i < count; i++)
		{
			var pos = Vector3.Slerp(p1, p2, i / (float)count);
			// The absolute z of the slerped point becomes x, so the buttons fan out along an arc
			// on the positive-x side.
			var pos2D = new Vector2(Mathf.Abs(pos.z), pos.y);

			var instance = buttonPrefab.Instantiate(transform, false);
			instance.transform.localPosition = pos2D + offset;
			instance.Init(phrases[i - 1], driver);
			instance.gameObject.SetActive(false);

			buttons.Add(instance);
		}
	}

	public void SetOpen(bool state)
	{
		isOpen = state;

		foreach (var button in buttons)
			button.gameObject.SetActive(state);
	}

	public void Toggle()
	{
		SetOpen(!isOpen);
	}

	public static void Talk(string phrase)
	{
		self.SetOpen(false);

		// Sends only when more than talkDelayTime seconds of real time have passed since the last
		// send; the menu closes either way.
		if (Time.realtimeSinceStartup - self.talkDelayTime > self.lastTalkTime)
		{
			self.lastTalkTime = Time.realtimeSinceStartup;
			MatchController.SendPhrase(phrase);
		}
	}
}
