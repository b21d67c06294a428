/*
 * One row of the HillKing rating table. It shows a 1-based place, the player's name, wins, and the
 * bounty for that place, with "test data" shown when name or wins cannot be read.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class HillkingRating : MonoBehaviour
{
	public Text num;
	public Text player;
	public Text wins;
	public Text bounty;

	public void Init(int place, JsonData data)
	{
		gameObject.SetActive(true);
		num.text = (place + 1).ToString();
		
		try
		{
			player.text = data["name"].ToString();
		}
		catch
		{
			player.text = "test data";
		}
		
		int winsNum = 0;
		try
		{
			winsNum = CWUtils.ToInt(data["wins"]);
			wins.text = winsNum.ToString();
		}
		catch
		{
			wins.text = "test data";
		}
		
		// No wins gives 0. Otherwise the bounty is min(fullBounty × level, MaxBounty) ×
		// perc^place, so with a cap of 1000 and perc 0.5, place 2 (the third row) gets 250.
		bounty.text = winsNum <= 0 ? "0" : Mathf.Round(Mathf.Min(HillKing.fullBounty * HillKing.level, HillKing.MaxBounty) * Mathf.Pow(CWUtils.ToFloat(HillKing.configs["perc"]), place)).ToString();
	}
}
