using UnityEngine;
using UnityEngine.UI;

/// <summary>Scene "Main", the player's profile and the chats.</summary>
public static partial class Scenes
{
    static void Social(Gui gui)
    {
        Ui<Profile>(gui, "Profile", false);
        Ui<AvatarEditor>(gui, "AvatarEditor", false);
        Ui<GlobalChat>(gui, "GlobalChat", false);
        var chat = Ui<ChatPanel>(gui, "ChatPanel", false);
        var profile = Ui<ChatProfile>(gui, "ChatProfile", false);
        var contacts = Ui<ChatContacts>(gui, "ChatContacts", false);
        contacts.chatPanel = chat;
        contacts.profilePanel = profile;
        Ui<NotificationPanel>(gui, "NotificationPanel", false);
    }
}
