/*
 * Displays one chat line as name and message, with the player's own lines in a different colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class GlobalChatMessage : MonoBehaviour
{
  public Text text;

  public Color myColor;
  public Color incomeColor;

  public void Init(string playerName, string message, bool isMine)
  {
    text.text = playerName + ": " + message;
    text.color = isMine ? myColor : incomeColor;
  }
}
