/*
 * On each pointer click, plays the assigned clip at the set volume through SoundManager, or the
 * shared button sound when no clip is assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ButtonSoundOnClick : MonoBehaviour, IPointerClickHandler
{
    public AudioClip sound;
    public float volume = 1f;

    public void OnPointerClick(PointerEventData eventData)
    {
        if(sound)
            SoundManager.Play(sound, volume, false);
        else
            SoundManager.PlayButtonSound();
    }
}
