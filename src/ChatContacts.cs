/*
 * Keeps the client's chat contact list and the paged list of online players, both drawn into the
 * same fixed set of row views. On first start or enable it requests the full chat data and fills
 * the blacklist. It then passes that reply to the same handler that merges poll replies, and that
 * handler schedules a poll every 3 seconds, sending the last message time it has seen. Each merge
 * turns messages into Contact objects, keeps ignored senders in a separate dictionary, re-sorts
 * contacts newest first and redraws the list. If any message is unread and its chat is not open,
 * it also shows a notification and plays a sound. A static instance lets ChatPanel and ChatPlayer
 * read and change contacts, the blacklist and messages.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public class ChatContacts : MonoBehaviour, IAwakeable
{
    public AudioClip newMessageSound;
    public AudioClip newMessageSoundFromActiveChat;
    public ChatPlayer[] playersList;
    public ChatPlayer playerPrefab;
    public ChatPanel chatPanel;
    public ChatProfile profilePanel;
    public Transform grid;
    public Button up;
    public Button down;
    public InputField searchInput;
    public GameObject loading;

    /// <summary>
    /// Contacts keyed by user id that are not on the blacklist. orderedContacts holds the same
    /// objects sorted newest first for paging. removedContacts holds blacklisted senders, so their
    /// history is still kept.
    /// </summary>
    public Dictionary<string, Contact> contacts = new Dictionary<string, Contact>();
    public Dictionary<string, Contact> removedContacts = new Dictionary<string, Contact>();
    public List<Contact> orderedContacts = new List<Contact>();
    public List<string> blackList = new List<string>();

    /// <summary>
    /// From the last online-list reply: onlinePlayers maps user ids to names, and playersState maps
    /// the same ids to a state string.
    /// </summary>
    private JsonData onlinePlayers;
    private JsonData playersState;
    /// <summary>
    /// Server time taken from the last "cl" field. It is sent back on each poll and used as the
    /// read point by Contact.SetMessagesRead.
    /// </summary>
    private int lastMessageTime;
    private int contacts_page;
    private int players_page;
    private bool inited;
    /// <summary>
    /// Set when a reply carries chat data, and cleared by SetSlowUpdate
    /// GameSettings.FastUpdateDilation seconds after the latest such reply.
    /// </summary>
    private bool fastUpdate;
    private bool isContacts = true;
    private string searchString;
    /// <summary>
    /// Assigned in OnAwake. Every static member dereferences it, so OnAwake must run before any of
    /// them is called.
    /// </summary>
    private static ChatContacts self;

    /// <summary>
    /// Page size equals the number of row views, so all paging math follows the length of
    /// playersList.
    /// </summary>
    int playersPerPage
    {
        get { return playersList.Length; }
    }

    void IAwakeable.OnAwake()
    {
        self = this;
    }

    /// <summary>
    /// Both OnStart and OnEnable call Init. Once loaded, later calls only redraw.
    /// </summary>
    void IAwakeable.OnStart()
    {
        Init();
    }

    void OnEnable()
    {
        Init();
    }

    /// <summary>
    /// Until a load succeeds, Init shows the spinner, hides the rows and requests the full data.
    /// The flag is set only on success, so after a failed reply the next enable tries again.
    /// </summary>
    void Init()
    {
        if (!inited)
        {
            loading.SetActive(true);
            HidePlayers();
            JsonData data = GlobalChat.GetDataForRequest();
            PHP.Request(PHPAction.ChatGetData, data, OnGetData, false);
        }
        else
            Refresh();
    }

    void OnGetData(JsonData responce)
    {
        // Unity's destroyed-object check. The reply can arrive after this component has been
        // destroyed.
        if (!this)
            return;

        loading.SetActive(false);
        // All three collections are emptied even when the request fails. On success they are
        // rebuilt from the reply alone.
        contacts.Clear();
        orderedContacts.Clear();
        removedContacts.Clear();

        if (PHP.IsSuccess(responce))
        {
            inited = true;
            // The blacklist must be filled before the merge below, so that ignored senders go into
            // removedContacts and not contacts.
            blackList.Clear();
            if (responce.ContainsKey("bs"))
                for (int i = 0; i < responce["bs"].Count; i++)
                    blackList.Add(responce["bs"][i].ToString());

            // The initial reply has the same shape as a poll reply, so it is merged by the same
            // code, and that code also schedules the first poll.
            CheckMessagesCallback(responce);
        }
    }

    /// <summary>
    /// Does nothing until the first load has succeeded. "cl" carries the latest server time seen so
    /// far.
    /// </summary>
    void CheckMessages()
    {
        if (!inited)
            return;

        JsonData data = GlobalChat.GetDataForRequest();
        data["cl"] = lastMessageTime;
        PHP.Request(PHPAction.ChatCheck, data, CheckMessagesCallback, false);
    }

    /// <summary>
    /// The next poll is rescheduled at the end whether or not the reply succeeded, so polling
    /// continues after errors.
    /// </summary>
    void CheckMessagesCallback(JsonData responce)
    {
        if (!this)
            return;

        if (PHP.IsSuccess(responce, false))
        {
            GlobalChat.SetMessages(responce);

            // A reply without "chat" only updates GlobalChat.
            if (responce.ContainsKey("chat"))
            {
                fastUpdate = true;
                CancelInvoke("SetSlowUpdate");
                Invoke("SetSlowUpdate", GameSettings.FastUpdateDilation);

                lastMessageTime = responce["cl"].ToInt();

                int newMessagesCount = 0;
                Contact singleContactWithNewMessages = null;
                bool wasInActiveChat = false;

                // Each sender entry carries "n" for the name, "l" for the last time and "m" for
                // messages. Each message is an array of a direction flag, the text, a read flag
                // and a server time.
                foreach (var userId in responce["chat"].Keys)
                {
                    Contact contact = null;

                    // Ignored senders are created in, or reused from, removedContacts. Their
                    // messages are stored, but they never appear in the list and never raise a
                    // notification.
                    if (IsIgnored(userId))
                    {
                        if (!removedContacts.ContainsKey(userId))
                        {
                            contact = new Contact(userId, responce["chat"][userId].ContainsKey("n") ? responce["chat"][userId]["n"].ToString() : string.Empty);
                            removedContacts.Add(userId, contact);
                        }
                        else
                            contact = removedContacts[userId];
                    }
                    else
                    {
                        if (!contacts.ContainsKey(userId))
                        {
                            contact = new Contact(userId, responce["chat"][userId].ContainsKey("n") ? responce["chat"][userId]["n"].ToString() : string.Empty);
                            contacts.Add(userId, contact);
                        }
                        else
                            contact = contacts[userId];
                    }

                    // Taking the maximum keeps the sort time from moving backwards if an entry
                    // carries an older "l".
                    contact.lastMessageTime = Mathf.Max(contact.lastMessageTime, responce["chat"][userId]["l"].ToInt());

                    JsonData msgs = responce["chat"][userId]["m"];
                    for (int i = 0; i < msgs.Count; i++)
                    {
                        // Element 0 equal to 1 marks an incoming message. Element 3 is converted
                        // from server time to local time.
                        Message msg = new Message((int)msgs[i][0] == 1, msgs[i][1].ToString(), CWUtils.ServerTimeStampToLocal(msgs[i][3].ToInt()));
                        contact.messages.Add(msg);

                        // If the panel is open with this sender, the message is also appended to
                        // the visible conversation right away.
                        if (ChatPanel.IsOpenWithUser(userId))
                            ChatPanel.AddMessage(msg);

                        // Only incoming messages whose element 2 is 0 add to the unread count. The
                        // count builds up across polls until it is marked read.
                        if (msg.inicome && (int)msgs[i][2] == 0)
                            contact.unreadMessages++;
                    }

                    if (contact.unreadMessages > 0 && !IsIgnored(userId))
                    {
                        // For the open chat, messages are marked read at once and the quieter
                        // active-chat sound plays instead of a notification.
                        if (ChatPanel.IsOpenWithUser(userId))
                        {
                            contact.SetMessagesRead();
                            SoundManager.Play(newMessageSoundFromActiveChat);
                            wasInActiveChat = true;
                        }
                        else
                        {
                            // The single contact survives only if exactly one contact adds unread
                            // messages. For example, A with 2 and then B with 1 gives a count of 3
                            // and null, so the notification opens the list rather than a chat.
                            // Each contact adds its whole unread count, including unread messages
                            // left from earlier replies.
                            if (newMessagesCount == 0)
                                singleContactWithNewMessages = contact;
                            else
                                singleContactWithNewMessages = null;

                            newMessagesCount += contact.unreadMessages;
                        }
                    }
                }

                // Rebuilt from contacts only, so ignored senders are never listed.
                orderedContacts = new List<Contact>(contacts.Values);
                orderedContacts.Sort(CompareContacts);
                RefreshIfContacts();

                if (newMessagesCount > 0)
                {
                    // The plural phrase is used when more than one unread message is counted in
                    // total.
                    string phraseKey = (newMessagesCount > 1) ? "new_messages" : "new_message";
                    if (singleContactWithNewMessages != null)
                        NotificationPanel.Show(Localization.Get(phraseKey), singleContactWithNewMessages.OpenChat);
                    else
                        NotificationPanel.Show(Localization.Get(phraseKey), Open);

                    // The generic sound is skipped if the active-chat sound already played during
                    // this reply.
                    if (!wasInActiveChat)
                        SoundManager.Play(newMessageSound);
                }
            }
        }

        // Cancelling first keeps a single pending poll, even when the initial load and a poll
        // reply both reach this point.
        CancelInvoke("CheckMessages");
        Invoke("CheckMessages", 3);
    }

    /// <summary>
    /// Sorts newest first by lastMessageTime. If either argument is null, or both are the same
    /// object, the result is 0.
    /// </summary>
    int CompareContacts(Contact a, Contact b)
    {
        if (a == null || b == null)
            return 0;

        if (a == b)
            return 0;
        else if (a.lastMessageTime > b.lastMessageTime)
            return -1;
        else return 1;
    }

    void SetSlowUpdate()
    {
        fastUpdate = false;
    }

    public void Open()
    {
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Searches non-ignored contacts first, and removed ones only when includeRemoved is set.
    /// Returns null if the id is in neither.
    /// </summary>
    public static Contact GetContact(string id, bool includeRemoved = false)
    {
        if (self.contacts.ContainsKey(id))
            return self.contacts[id];
        else if (includeRemoved && self.removedContacts.ContainsKey(id))
            return self.removedContacts[id];

        return null;
    }

    /// <summary>
    /// Removes the id from every collection it is in, then redraws if the list is showing.
    /// </summary>
    public static void DeleteContact(string id)
    {
        if (self.contacts.ContainsKey(id))
        {
            self.orderedContacts.Remove(self.contacts[id]);
            self.contacts.Remove(id);
        }

        if (self.removedContacts.ContainsKey(id))
            self.removedContacts.Remove(id);
        self.RefreshIfContacts();
    }

    public static bool IsIgnored(string id)
    {
        return self.blackList.Contains(id);
    }

    /// <summary>
    /// Ignoring adds the id to the blacklist and moves an existing contact into removedContacts.
    /// Unignoring, if the id was blacklisted, moves the contact back, re-sorts and redraws.
    /// </summary>
    public static void SetIgnore(string id, bool ignore)
    {
        if (ignore)
        {
            if (!self.blackList.Contains(id))
                self.blackList.Add(id);

            if (self.contacts.ContainsKey(id))
            {
                self.removedContacts.Add(id, self.contacts[id]);
                self.orderedContacts.Remove(self.contacts[id]);
                self.contacts.Remove(id);
                self.RefreshIfContacts();
            }
        }
        else if (self.blackList.Contains(id))
        {
            self.blackList.Remove(id);

            if (self.removedContacts.ContainsKey(id))
            {
                self.contacts.Add(id, self.removedContacts[id]);
                self.orderedContacts.Add(self.removedContacts[id]);
                self.orderedContacts.Sort(self.CompareContacts);
                self.removedContacts.Remove(id);
                self.RefreshIfContacts();
            }
        }
    }

    /// <summary>
    /// Records a message sent locally, creating the contact if needed. The message gets a local
    /// timestamp, while sorting uses the server timestamp, so the contact moves to the top.
    /// </summary>
    public static void AddMessage(string id, string msg, bool income, string name)
    {
        if (!self.contacts.ContainsKey(id))
        {
            self.contacts.Add(id, new Contact(id, name));
            self.orderedContacts.Add(self.contacts[id]);
        }

        self.contacts[id].messages.Add(new Message(income, msg, CWUtils.GetTimeStamp()));
        self.contacts[id].lastMessageTime = CWUtils.GetServerTimeStamp();
        self.orderedContacts.Sort(self.CompareContacts);
        self.RefreshIfContacts();
    }

    /// <summary>
    /// Both toggles switch the shared row views between contacts mode and online mode, then redraw.
    /// </summary>
    public void OnContactsToggle()
    {
        isContacts = true;
        Refresh();
    }
    public void OnOnlineToggle()
    {
        isContacts = false;
        Refresh();
    }

    /// <summary>
    /// Pages are clamped at 0 here. The contacts page is also clamped from above in Refresh. The
    /// players page has no upper clamp, but DrawPlayers disables the down button on a short page.
    /// </summary>
    public void SetPage(int change)
    {
        if (isContacts)
            contacts_page = Mathf.Max(contacts_page + change, 0);
        else
            players_page = Mathf.Max(players_page + change, 0);
        Refresh();
    }

    /// <summary>
    /// Redraws only when the list is visible and in contacts mode, so poll merges never start an
    /// online-list request.
    /// </summary>
    public void RefreshIfContacts()
    {
        if (isContacts && gameObject.activeInHierarchy)
            Refresh();
    }

    public void Refresh()
    {
        if (!inited)
            return;

        if (isContacts)
        {
            up.interactable = contacts_page > 0;
            // maxPage = ceil(count / pageSize - 1), computed from the unfiltered list. For
            // example, 12 contacts with 5 rows gives ceil(1.4) = 2, so pages 0 to 2. With 0
            // contacts, ceil(-1) = -1 is clamped to 0.
            int maxPage = Mathf.Max(Mathf.CeilToInt(orderedContacts.Count / (float)playersPerPage - 1), 0);
            contacts_page = Mathf.Min(contacts_page, maxPage);
            down.interactable = contacts_page < maxPage;

            List<Contact> contactsToMap = new List<Contact>();
            // A non-empty search keeps contacts whose name contains the query, using the
            // case-sensitive string.Contains.
            if (string.IsNullOrEmpty(searchString))
                contactsToMap = orderedContacts;
            else
                contactsToMap = orderedContacts.FindAll(ContactSearch);

            for (int i = 0; i < playersList.Length; i++)
            {
                // Row i shows item page * pageSize + i. For example, page 2 with 5 rows shows
                // items 10 to 14. Rows past the end are hidden.
                int index = contacts_page * playersPerPage + i;
                if (contactsToMap.Count > index)
                {
                    playersList[i].gameObject.SetActive(true);
                    playersList[i].Init(contactsToMap[index]);
                }
                else
                    playersList[i].gameObject.SetActive(false);
            }
        }
        else
        {
            // Online mode asks the server for page "p" filtered by "s". Rows stay hidden and both
            // buttons stay disabled until the reply arrives.
            HidePlayers();
            up.interactable = false;
            down.interactable = false;
            loading.SetActive(true);
            JsonData data = new JsonData();
            data["p"] = players_page;
            data["s"] = searchString;
            PHP.Request(PHPAction.ChatGetOnline, data, OnGetOnlinePlayers, false);
        }
    }

    void OnGetOnlinePlayers(JsonData responce)
    {
        if (!this)
            return;

        // If the user switched back to contacts while waiting, the reply is dropped and only the
        // spinner is hidden.
        if (isContacts)
        {
            loading.SetActive(false);
            return;
        }

        if (PHP.IsSuccess(responce))
        {
            onlinePlayers = responce["users"];
            playersState = responce["states"];
            // Forces object type so Keys works when the server sends an empty map as [].
            onlinePlayers.SetJsonType(JsonType.Object);
            DrawPlayers();
        }
    }

    bool ContactSearch(Contact a)
    {
        return a.name.Contains(searchString);
    }

    /// <summary>
    /// The query is trimmed, and only a changed query resets the online page and redraws. The
    /// contacts page keeps its value until Refresh clamps it.
    /// </summary>
    public void OnSearchSubmit(string text)
    {
        string query = text.Trim();
        if (query != searchString)
        {
            players_page = 0;
            searchString = query;
            Refresh();
        }
    }

    void HidePlayers()
    {
        for (int i = 0; i < playersList.Length; i++)
            playersList[i].gameObject.SetActive(false);
    }

    /// <summary>
    /// The down button is enabled only when the reply holds exactly 10 players, which is treated as
    /// a full page.
    /// </summary>
    void DrawPlayers()
    {
        up.interactable = players_page > 0;
        down.interactable = onlinePlayers.Count == 10;
        loading.SetActive(false);

        // Rows follow the order of the reply's keys. Ids beyond the number of rows are not shown,
        // and rows beyond the ids are hidden.
        List<string> ids = new List<string>(onlinePlayers.Keys);
        for (int i = 0; i < playersList.Length; i++)
        {
            if (ids.Count > i)
            {
                playersList[i].gameObject.SetActive(true);
                // playersState must hold an entry for every id in onlinePlayers.
                playersList[i].Init(ids[i], onlinePlayers[ids[i]].ToString(), playersState[ids[i]].ToString());
            }
            else
                playersList[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// One conversation. unreadMessages is raised by poll merges and reset to zero by
    /// SetMessagesRead.
    /// </summary>
    public class Contact
    {
        public string id;
        public string name;
        public int unreadMessages;
        public int lastMessageTime;
        public List<Message> messages = new List<Message>();

        public Contact(string id, string name)
        {
            this.id = id;
            this.name = name;
        }

        /// <summary>
        /// ChatPanel.Init also calls SetMessagesRead, so the second call finds a count of 0 and
        /// sends nothing.
        /// </summary>
        public void OpenChat()
        {
            ChatPanel.Open(id, name);
            SetMessagesRead();
        }

        /// <summary>
        /// Sends a request only when something was unread, passing the list's latest poll time as
        /// the read point.
        /// </summary>
        public void SetMessagesRead()
        {
            if (unreadMessages > 0)
            {
                unreadMessages = 0;

                JsonData data = new JsonData();
                data["id"] = id;
                data["t"] = self.lastMessageTime;
                PHP.Request(PHPAction.ChatRead, data);
            }
        }
    }

    public class Message
    {
        /// <summary>
        /// True for messages received from the other user, false for ones sent from here.
        /// </summary>
        public bool inicome;
        public bool unread;
        public string text;
        public int time;

        public Message(bool inicome, string text, int time)
        {
            this.inicome = inicome;
            this.text = text;
            this.time = time;
        }
    }
}
