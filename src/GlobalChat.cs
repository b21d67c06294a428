/*
 * Runs the in-game chat. It builds the room list from the auth configs, remembers the chosen room
 * in PlayerPrefs and shows the messages returned by the server. Switching rooms clears the view,
 * resets lastMessageId and disables sending until the next successful check for that room. Checks
 * either come from CheckMessages or from callers that pair GetDataForRequest with SetMessages;
 * both end in CheckMessagesCallback. Sent messages are shown locally right away.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public class GlobalChat : MonoBehaviour, IAwakeable
{
  #region Singleton
  public static GlobalChat self;
  #endregion


  public GlobalChatMessage messagePrefab;
  public Transform container;

  public Dropdown roomsDropdown;
  public InputField inputField;

  public ScrollRect scrollRect;
  public Text lastMessageText;
  public Button sendButton;

  /// <summary>
  /// Room keys in dropdown order, so a dropdown index is also an index into this list.
  /// </summary>
  private List<string> rooms = new List<string>();

  private int currentRoom = -1;

  /// <summary>
  /// Cursor sent to the server as gl. A room change sets it to 0, and it stays at 1 or more once a
  /// response with a room key has been handled.
  /// </summary>
  private int lastMessageId = 0;

  private bool canSend = false;

  private static string RoomFromPrefs
  {
    get
    {
      return PlayerPrefs.GetString("global_chat_room", "main");
    }
    set
    {
      PlayerPrefs.SetString("global_chat_room", value);
    }
  }

  public void OnAwake()
  {
    self = this;
  }

  public void OnStart()
  {
    rooms = new List<string>();
    roomsDropdown.ClearOptions();

    // Any failure while reading chat_rooms falls back to adding the main room.
    try
    {
      for (int i = 0; i < Core.authData["configs"]["chat_rooms"].Count; i++)
      {
        string room = Core.authData["configs"]["chat_rooms"][i].ToString();
        rooms.Add(room);
        roomsDropdown.options.Add(new Dropdown.OptionData(Localization.Get("room_" + room)));
      }
    }
    catch
    {
      rooms.Add("main");
      roomsDropdown.options.Add(new Dropdown.OptionData(Localization.Get("room_main")));
    }

    // A saved room that is unknown gives IndexOf -1, which Max turns into the first room.
    roomsDropdown.value = Mathf.Max(0, rooms.IndexOf(RoomFromPrefs));
    ChangeRoom(roomsDropdown.value);

    Localization.OnLangChangedEvent += OnLangChanged;
  }

  private void OnDestroy()
  {
    Localization.OnLangChangedEvent -= OnLangChanged;
  }

  private void OnLangChanged()
  {
    // Reselecting the current room clears the messages and resets the cursor, so the next check
    // asks for them in the new language.
    ChangeRoom(currentRoom);
  }

  public void ClearMessages()
  {
    container.RemoveChildren();
  }

  public void ChangeRoom(int index)
  {
    if (!self)
      return;

    // Out-of-range indexes, including -1, fall back to the first room.
    if (index < 0 || index >= rooms.Count)
      index = 0;

    // Sending stays off until a check for this room succeeds.
    canSend = false;
    sendButton.interactable = false;

    currentRoom = index;
    RoomFromPrefs = rooms[index];
    lastMessageId = 0;

    ClearMessages();
  }

  private void CheckMessages()
  {
    if (!this || rooms.Count == 0)
      return;

    if (currentRoom < 0 || currentRoom >= rooms.Count)
      currentRoom = 0;

    JsonData data = new JsonData();
    data["gl"] = lastMessageId;
    data["room"] = rooms[currentRoom];
    data["lang"] = Localization.CurrentLang;

    PHP.Request(PHPAction.ChatCheck, data, CheckMessagesCallback, false);
  }

  public static JsonData GetDataForRequest()
  {
    JsonData data = new JsonData();
    data["gl"] = self.lastMessageId;
    data["room"] = self.rooms[self.currentRoom];
    data["lang"] = Localization.CurrentLang;

    return data;
  }

  public static void SetMessages(JsonData responce)
  {
    if (!self)
      return;

    self.CheckMessagesCallback(responce);
  }

  private void CheckMessagesCallback(JsonData responce)
  {
    if (!this)
      return;

    if (!responce.ContainsKey("room"))
      return;

    // Responses for another room are ignored, such as one that arrives after a room switch.
    if (PHP.IsSuccess(responce, false) && responce["room"].ToString() == rooms[currentRoom])
    {
      canSend = true;
      sendButton.interactable = true;
      if (responce.ContainsKey("global"))
      {
        lastMessageId = responce["gl"].ToInt();
        if (lastMessageId <= 0) lastMessageId = 1;
        if (responce["global"].Count > 0)
        {
          for (int i = 0; i < responce["global"].Count; i++)
          {
            GlobalChatMessage chatMessage = CWUtils.Instantiate(messagePrefab, container, true, true, true);
            // Each entry holds a name and a text; a third element marks the line as the player's
            // own.
            chatMessage.Init(responce["global"][i][0].ToString(), responce["global"][i][1].ToString(), responce["global"][i].Count == 3);
            // lastMessageText ends up with the newest message of the batch.
            lastMessageText.text = responce["global"][i][0] + ": " + responce["global"][i][1];
          }
        }
      }
    }

    if (lastMessageId <= 0) lastMessageId = 1;
  }


  public void Send()
  {
    if (!this || rooms.Count == 0)
      return;

    if (currentRoom < 0 || currentRoom >= rooms.Count)
      currentRoom = 0;

    if (!canSend)
      return;

    string msg = inputField.text.Trim();
    if (string.IsNullOrEmpty(msg))
      return;

    JsonData data = new JsonData();
    data["msg"] = msg;
    data["lang"] = Localization.CurrentLang;
    data["room"] = rooms[currentRoom];

    PHP.Request(PHPAction.ChatSend, data, Onsend, false);
    // The message is shown locally before the server answers; Onsend only passes the reply to
    // PHP.IsSuccess.
    GlobalChatMessage chatMessage = CWUtils.Instantiate(messagePrefab, container, true, true, true);
    chatMessage.Init(Core.user["name"].ToString(), msg, true);
    inputField.text = string.Empty;
    SetScrollZero();
  }

  private void Onsend(JsonData responce)
  {
    PHP.IsSuccess(responce, true);
  }

  public void SetScrollZero()
  {
    // The short delay lets the layout include the new message before the view jumps to the bottom.
    Invoke("SetScrollZeroDelayed", 0.05f);
  }

  private void SetScrollZeroDelayed()
  {
    scrollRect.normalizedPosition = Vector2.zero;
  }
}
