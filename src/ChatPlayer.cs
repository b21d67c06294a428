/*
 * One row of the shared list, in one of two modes. In contacts mode it is bound to a Contact and
 * shows that contact's unread count, refreshed every frame. In online mode it shows a name and a
 * colored state badge. Chat and Profile open the matching panel for the stored id.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatPlayer : MonoBehaviour
{
    public Text nameText;
    public Text newMessages;
    public Image statusBg;
    public Color menuColor;
    public Color battleColor;
    public Localization status;

    string id;
    string playerName;
    ChatContacts.Contact contact;

    public void Init(string id, string name, string state)
    {
        contact = null;
        this.id = id;
        this.playerName = name;
        nameText.text = name;

        if (!string.IsNullOrEmpty(state))
        {
            statusBg.gameObject.SetActive(true);
            // "menu" uses the menu color and any other non-empty state uses the battle color. The
            // label phrase is "status_" followed by the state.
            statusBg.color = state == "menu" ? menuColor : battleColor;
            status.SetPhrase("status_" + state);
        }
        else
            statusBg.gameObject.SetActive(false);

        // Links an existing contact, if there is one, so that Update can show its unread count in
        // online mode too.
        contact = ChatContacts.GetContact(id);
        newMessages.gameObject.SetActive(false);
    }

    public void Init(ChatContacts.Contact contact)
    {
        this.contact = contact;
        this.id = contact.id;
        this.playerName = contact.name;
        nameText.text = contact.name;
        statusBg.gameObject.SetActive(false);
        newMessages.gameObject.SetActive(false);
    }

    /// <summary>
    /// The badge is polled every frame, so it follows read and unread changes without any callback.
    /// </summary>
    void Update()
    {
        if (contact != null)
        {
            newMessages.gameObject.SetActive(contact.unreadMessages > 0);
            newMessages.text = contact.unreadMessages.ToString();
        }
    }

    public void Chat()
    {
        // Does nothing while the row has never been initialised.
        if (!string.IsNullOrEmpty(id))
        {
            newMessages.gameObject.SetActive(false);
            ChatPanel.Open(id, playerName);
        }
    }

    public void Profile()
    {
        if (!string.IsNullOrEmpty(id))
        {
            ChatProfile.Open(id, playerName);
        }
    }
}
