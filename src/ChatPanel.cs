/*
 * Shows one conversation with another player. Init loads the avatar, rebuilds the bubbles from the
 * stored contact messages, marks them read, and sets the delete, ignore and unignore buttons.
 * During polls, ChatContacts uses IsOpenWithUser and AddMessage to append live messages. Send
 * posts the text to the server, records it through ChatContacts.AddMessage and adds a bubble
 * directly. Delete, ignore and unignore each ask for confirmation, send a request and update
 * ChatContacts.
 */
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class ChatPanel : MonoBehaviour, IAwakeable
{
    public ChatMessage messagePrefab;
    public Text username;
    public RawImage avatar;
    public Transform grid;
    public ScrollRect scrollRect;
    public InputField input;
    public Button delete;
    public Button ignore;
    public Button unignore;

    string userId;
    string playerName;
    /// <summary>
    /// Assigned in OnAwake. The static members need it before they are called.
    /// </summary>
    static ChatPanel self;

    void IAwakeable.OnAwake()
    {
        self = this;
    }

    void IAwakeable.OnStart()
    {
    }

    void OnEnable()
    {
        SetScrollZero();
    }

    public static void Open(string id, string name)
    {
        self.Init(id, name);
    }

    public static bool IsOpenWithUser(string id)
    {
        // True only while the panel is active and showing exactly this id.
        return self.gameObject.activeInHierarchy && self.userId == id;
    }

    /// <summary>
    /// Used both for replaying history in Init and for live messages from polls. A bubble counts as
    /// "mine" when the message is not incoming.
    /// </summary>
    public static void AddMessage(ChatContacts.Message msg)
    {
        ChatMessage message = CWUtils.Instantiate(self.messagePrefab, self.grid, true, true, true);
        message.Init(msg.text, !msg.inicome, msg.time);
        self.SetScrollZero();
    }

    public void Init(string id, string name)
    {
        gameObject.SetActive(true);
        userId = id;
        playerName = name;
        username.text = name;
        input.text = string.Empty;

        avatar.texture = null;
        BundlesManager.TryLoadAvatar(id, OnTryLoadAvatar);

        grid.RemoveChildren();
        // Removed contacts are included, so a blacklisted user's history still shows.
        ChatContacts.Contact contact = ChatContacts.GetContact(id, true);
        bool isIgnored = ChatContacts.IsIgnored(id);

        if (contact != null)
        {
            contact.SetMessagesRead();
            delete.gameObject.SetActive(true);
            if (contact.messages.Count > 0)
                foreach (var message in contact.messages)
                    AddMessage(message);
        }
        else
            delete.gameObject.SetActive(false);

        // Exactly one of the ignore and unignore buttons is shown, matching the blacklist.
        ignore.gameObject.SetActive(!isIgnored);
        unignore.gameObject.SetActive(isIgnored);
    }

    void OnTryLoadAvatar(UnityWebRequest www)
    {
        if (!this)
            return;

        // A failed or empty download leaves the texture null, as Init set it.
        if (!www.isError && www.downloadedBytes > 0)
        {
            Texture2D avatarTexture = new Texture2D(1, 1);
            if (avatarTexture.LoadImage(www.downloadHandler.data))
                self.avatar.texture = avatarTexture;
            else
                self.avatar.texture = null;
        }
    }

    /// <summary>
    /// The scroll is applied 0.05 s later rather than at once. A normalizedPosition of zero is the
    /// bottom, where the newest bubbles are.
    /// </summary>
    public void SetScrollZero()
    {
        Invoke("SetScrollZeroDelayed", 0.05f);
    }

    void SetScrollZeroDelayed()
    {
        scrollRect.normalizedPosition = Vector2.zero;
    }

    public void Send()
    {
        // Sending to a blacklisted user is refused with a message, and nothing is sent.
        if (ChatContacts.IsIgnored(userId))
        {
            ConfirmPanel.Show(Localization.Get("contact_ignored_write"));
            return;
        }

        string messageText = input.text.Trim();
        if (string.IsNullOrEmpty(messageText))
            return;

        JsonData data = new JsonData();
        data["id"] = userId;
        data["msg"] = messageText;
        // Local state is updated without waiting for the reply. Onsend only passes the reply
        // through PHP.IsSuccess.
        PHP.Request(PHPAction.ChatSend, data, Onsend);

        ChatContacts.AddMessage(userId, messageText, false, playerName);

        // ChatContacts.AddMessage never touches the panel, so the outgoing bubble is created here.
        ChatMessage message = CWUtils.Instantiate(messagePrefab, grid, true, true, true);
        message.Init(messageText, true, CWUtils.GetTimeStamp());
        input.text = string.Empty;

        // The contact now exists, so deleting becomes possible.
        delete.gameObject.SetActive(true);
        SetScrollZero();
    }

    void Onsend(JsonData responce)
    {
        PHP.IsSuccess(responce);
    }

    public void Delete()
    {
        ConfirmPanel.Show(Localization.Get("contact_delete_confirm"), DeleteConfirm);
    }

    void DeleteConfirm(bool confirmed)
    {
        if (confirmed)
        {
            JsonData data = new JsonData();
            data["id"] = userId;
            PHP.Request(PHPAction.ChatDelete, data);

            // The conversation is cleared locally right after the request, without waiting for a
            // reply.
            grid.RemoveChildren();
            ChatContacts.DeleteContact(userId);

            delete.gameObject.SetActive(false);
        }
    }

    public void Ignore()
    {
        ConfirmPanel.Show(Localization.Get("contact_ignore_confirm"), IgnoreConfirm);
    }

    void IgnoreConfirm(bool confirmed)
    {
        if (confirmed)
        {
            JsonData data = new JsonData();
            data["id"] = userId;
            PHP.Request(PHPAction.ChatIgnore, data);

            // Moves the contact out of the list and into removedContacts, then swaps the buttons.
            ChatContacts.SetIgnore(userId, true);

            ignore.gameObject.SetActive(false);
            unignore.gameObject.SetActive(true);
        }
    }
    public void Unignore()
    {
        ConfirmPanel.Show(Localization.Get("contact_unignore_confirm"), UnignoreConfirm);
    }

    void UnignoreConfirm(bool confirmed)
    {
        if (confirmed)
        {
            JsonData data = new JsonData();
            data["id"] = userId;
            PHP.Request(PHPAction.ChatUnignore, data);

            // Puts the contact back into the sorted list if it was held in removedContacts.
            ChatContacts.SetIgnore(userId, false);

            ignore.gameObject.SetActive(true);
            unignore.gameObject.SetActive(false);
        }
    }
}
