/*
 * Only exposes a Text field for other components to set.
 */
using UnityEngine;
using UnityEngine.UI;

public class DriverSpeach : MonoBehaviour
{
  public Text text;
}
