/*
 * Settings panel. It loads the sound, music and effects toggles from PlayerPrefs on start, saves
 * each change and forwards it to SoundManager or EnvironmentController, cycles the language with a
 * sprite from Resources/Langs, and handles leaving a battle. langIndex remembers the shown
 * language between NextLang and PrevLang calls.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SettingsMenu : MonoBehaviour, IAwakeable
{
    public Toggle sounds;
    public Toggle music;
    public Toggle fx;
    public Text giveUpText;

    public GameObject langsPanel;
    public Image langImage;
    private int langIndex = -1;

    public void OnAwake()
    {

    }

    public void OnStart()
    {
        // In offline mode the button reads as exit instead of give up, matching GiveUp, which
        // leaves offline matches without asking for confirmation.
        if (giveUpText)
            giveUpText.text = Localization.Get(MatchController.offlineMode ? "exit_battle" : "give_up");
        // With no stored preference, sounds and music default to on and effects to off.
        sounds.isOn = PlayerPrefs.GetInt("sounds", 1) == 1;
        music.isOn = PlayerPrefs.GetInt("music", 1) == 1;
        fx.isOn = PlayerPrefs.GetInt("fx", 0) == 1;
        if (langsPanel)
        {
            // langIndex stays -1 when the current language is not in the list, so NextLang then
            // starts at index 0.
            langIndex = Localization.langs.IndexOf(Localization.CurrentLang);
            if(langIndex > 0 && langIndex < Localization.langs.Count)
            {
                langImage.sprite = Resources.Load<Sprite>("Langs/" + Localization.langs[langIndex]);
            }
        }
    }

    public void NextLang()
    {
        langIndex++;
        // Wraps past the end back to 0; with 3 languages, index 2 becomes 0.
        if (langIndex < 0 || langIndex >= Localization.langs.Count)
        {
            langIndex = 0;
        }
        // Guards an empty list, where index 0 would be out of range.
        if (Localization.langs.Count > langIndex)
        {
            langImage.sprite = Resources.Load<Sprite>("Langs/" + Localization.langs[langIndex]);
            Localization.SetLang(Localization.langs[langIndex]);
        }
    }

    public void PrevLang()
    {
        langIndex--;
        // Wraps below 0 to the last language; with an empty list this gives -1, which the next
        // check rejects.
        if (langIndex < 0 || langIndex >= Localization.langs.Count)
        {
            langIndex = Localization.langs.Count - 1;
        }
        if (langIndex >= 0 && Localization.langs.Count > langIndex)
        {
            langImage.sprite = Resources.Load<Sprite>("Langs/" + Localization.langs[langIndex]);
            Localization.SetLang(Localization.langs[langIndex]);
        }
    }

    public void SetSounds(bool state)
    {
        // Each setter stores 1 or 0 under the same key that OnStart reads.
        PlayerPrefs.SetInt("sounds", state ? 1 : 0);
        SoundManager.SetSounds(state);
    }

    public void SetMusic(bool state)
    {
        PlayerPrefs.SetInt("music", state ? 1 : 0);
        SoundManager.SetMusic(state);
    }

    public void SetFX(bool state)
    {
        PlayerPrefs.SetInt("fx", state ? 1 : 0);
        EnvironmentController.SetFX(state);
    }

    public void GiveUp()
    {
        // Outside a battle scene nothing happens; in an online match a confirmation is shown, and
        // GiveUpConfirm acts on the answer.
        if (MatchController.isBattleScene)
        {
            if (!MatchController.offlineMode)
                ConfirmPanel.Show(Localization.Get("confirm_giveup"), GiveUpConfirm);
            else
                MatchController.self.LeaveMatch();
        }
    }

    public void GiveUpConfirm(bool confirmed)
    {
        // Only a confirmed answer in a battle scene hides the menu and gives up the match.
        if (confirmed && MatchController.isBattleScene)
        {
            gameObject.SetActive(false);
            MatchController.self.GiveUp();
        }
    }
}
