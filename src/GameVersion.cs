/*
 * Writes the client version into its Text. If SetVersion stored a different nonzero version, that
 * version is appended in green.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameVersion : MonoBehaviour
{
  private static int gameVersion;

  private void Start()
  {
    Text text = GetComponent<Text>();
    if (text)
    {
      text.text = "v0." + GameSettings.GameVersion + (gameVersion != 0 && GameSettings.GameVersion != gameVersion ? " / <color=" + Color.green.ToHex() + ">v0." + gameVersion + "</color>" : string.Empty);
    }
  }

  public static void SetVersion(int version)
  {
    gameVersion = version;
  }

}
