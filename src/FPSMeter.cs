/*
 * Every freq seconds, starting after one interval, writes a frame rate derived from the last
 * frame's time and the Photon ping into two text fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPSMeter : MonoBehaviour
{
    public Text text;
    public Text pingText;
    public float freq = 0.2f;

    void Start()
    {
        InvokeRepeating("GetFPS", freq, freq);
    }

    void GetFPS()
    {
        // Example: a 0.016 s frame gives 62.5, floored to 62.
        text.text = "fps: " + Mathf.Floor(1f / Time.deltaTime);
        pingText.text = "ping: " + PhotonNetwork.GetPing();
    }
}
