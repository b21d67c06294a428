/*
 * Opens and closes a panel through the Animator bool "IsOpen" and plays sound. Open and Close play
 * it only when the state actually changes, while Toggle always plays it. Nothing happens if the
 * object has no Animator.
 */
using UnityEngine;

public class LeftPanelAnimator : MonoBehaviour
{
	public AudioClip sound;

	public void Open()
	{
		Animator animator = GetComponent<Animator>();
		if (animator)
		{
			if (!animator.GetBool("IsOpen")) SoundManager.Play(sound);
			animator.SetBool("IsOpen", true);
		}
	}

	public void Close()
	{
		Animator animator = GetComponent<Animator>();
		if (animator)
		{
			if (animator.GetBool("IsOpen")) SoundManager.Play(sound);
			animator.SetBool("IsOpen", false);
		}
	}
	
	public void Toggle()
	{
		Animator animator = GetComponent<Animator>();
		if (animator)
		{
			SoundManager.Play(sound);
			animator.SetBool("IsOpen", !animator.GetBool("IsOpen"));
		}
	}
}
