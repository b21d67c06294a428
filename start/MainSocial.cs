using UnityEngine;
using UnityEngine.UI;

/// <summary>Scene "Main", the player's profile and the chats.</summary>
public static partial class Scenes
{
    static void Social(Gui gui)
    {
        var me = Ui<Profile>(gui, "Profile", false);
        var social = me.socialPanel = Ui(me, "Social");
        me.logEmail = Ui<InputField>(social, "LogEmail");
        me.logPassword = Ui<InputField>(social, "LogPassword");
        me.singEmail = Ui<InputField>(social, "SingEmail");
        me.singName = Ui<InputField>(social, "SingName");
        me.singPassword = Ui<InputField>(social, "SingPassword");
        me.singPasswordRepeat = Ui<InputField>(social, "SingPasswordRepeat");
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
