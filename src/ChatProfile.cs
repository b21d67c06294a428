/*
 * Shows another player's profile: name, avatar, language, wins summed over all cars, and a strip
 * of car cards. Each Init increments a request counter and captures the value in both callbacks,
 * so replies to earlier requests are ignored. Only visibleCarsCount cards are active at once, and
 * the scroll methods slide that window by one card.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class ChatProfile : MonoBehaviour, IAwakeable
{
    public ChatProfileCar carPrefab;
    public int visibleCarsCount;
    public Text username;
    public Text wins;
    public Text bot_wins;
    public Text lang;
    public RawImage avatar;
    public Transform grid;
    public Button up;
    public Button down;
    public GameObject loading;

    List<ChatProfileCar> cars = new List<ChatProfileCar>();
    int visibleCarIndex;
    /// <summary>
    /// Counter captured by each Init's callbacks. Only a reply whose captured value still equals it
    /// is handled.
    /// </summary>
    int lastRequest;
    static ChatProfile self;

    void IAwakeable.OnAwake()
    {
        self = this;
    }

    void IAwakeable.OnStart()
    {
    }

    public static void Open(string id, string name)
    {
        self.Init(id, name);
    }

    public void Init(string id, string name)
    {
        gameObject.SetActive(true);
        // Old car views are dropped before the request, and a late reply to an earlier request
        // is dropped when it comes, so it adds no cars.
        cars.Clear();
        grid.RemoveChildren();

        username.text = name;
        int request = ++lastRequest;

        avatar.texture = null;
        BundlesManager.TryLoadAvatar(id, www => { if (request == lastRequest) OnTryLoadAvatar(www); });

        loading.SetActive(true);

        JsonData data = new JsonData();
        data["id"] = id;
        PHP.Request(PHPAction.ChatGetProfile, data, r => { if (request == lastRequest) GetProfileCallback(r); });
    }

    void GetProfileCallback(JsonData responce)
    {
        if (!this)
            return;

        loading.SetActive(false);

        if (PHP.IsSuccess(responce))
        {
            // A new profile starts its visible window at the first car.
            visibleCarIndex = 0;
            lang.text = responce["lang"].ToString();

            int won = 0;
            int won_bot = 0;
            foreach (var carId in responce["cars"].Keys)
            {
                // int.Parse throws if a "wins" or "bot_wins" value is not an integer string.
                won += int.Parse(responce["cars"][carId]["wins"].ToString());
                won_bot += int.Parse(responce["cars"][carId]["bot_wins"].ToString());

                ChatProfileCar car = CWUtils.Instantiate(carPrefab, grid, true, true, true);
                car.Init(responce["cars"][carId]);
                cars.Add(car);
                // Cars after the first visibleCarsCount start hidden. For example, with a count of
                // 3 and 5 cars, cars 3 and 4 are hidden.
                if (cars.Count > visibleCarsCount)
                    car.gameObject.SetActive(false);
            }
            wins.text = won.ToString();
            bot_wins.text = won_bot.ToString();
        }
    }

    void OnTryLoadAvatar(UnityEngine.Networking.UnityWebRequest www)
    {
        if (!this)
            return;

        if (!www.isError && www.downloadedBytes > 0)
        {
            Texture2D avatarTexture = new Texture2D(1, 1);
            if (avatarTexture.LoadImage(www.downloadHandler.data))
                avatar.texture = avatarTexture;
            else
                avatar.texture = null;
        }
    }

    /// <summary>
    /// Hides the leftmost card and shows the next one. With a count of 3 and 5 cars, index 0 hides
    /// car 0, shows car 3 and becomes 1. It stops once index + count reaches 5.
    /// </summary>
    public void CarsScrollRight()
    {
        if (visibleCarIndex + visibleCarsCount < cars.Count)
        {
            cars[visibleCarIndex].gameObject.SetActive(false);
            cars[visibleCarIndex + visibleCarsCount].gameObject.SetActive(true);
            visibleCarIndex++;
        }
    }
    /// <summary>
    /// Shows the card that comes back in on the left, and hides the one pushed past the right edge
    /// if it exists.
    /// </summary>
    public void CarsScrollLeft()
    {
        if (visibleCarIndex > 0)
        {
            visibleCarIndex--;
            cars[visibleCarIndex].gameObject.SetActive(true);
            if (visibleCarIndex + visibleCarsCount < cars.Count)
                cars[visibleCarIndex + visibleCarsCount].gameObject.SetActive(false);
        }
    }
}
