/*
 * Adds the profile, avatar editor, chats and notification panel to the Main scene's Gui. The
 * profile's sign-in and sign-up fields sit under its Social child, and the contacts list links to
 * the chat and chat-profile panels built just before it.
 */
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
        var editor = Ui<AvatarEditor>(gui, "AvatarEditor", false);
        editor.imageMaxSize = new Vector2(512, 512);
        editor.slider = Ui<Slider>(editor, "slider");
        editor.slider.onValueChanged.AddListener(editor.Scale);
        var global = Ui<GlobalChat>(gui, "GlobalChat", false);
        global.roomsDropdown = Ui<Dropdown>(global, "Rooms");
        global.roomsDropdown.captionText = Ui<Text>(global.roomsDropdown, "Caption");
        var chat = Ui<ChatPanel>(gui, "ChatPanel", false);
        var profile = Ui<ChatProfile>(gui, "ChatProfile", false);
        profile.visibleCarsCount = 3;
        var contacts = Ui<ChatContacts>(gui, "ChatContacts", false);
        contacts.chatPanel = chat;
        contacts.profilePanel = profile;
        contacts.playersList = new ChatPlayer[10];
        for (int i = 0; i < 10; i++)
        {
            // Rows Player1 to Player10 fill playersList[0] to [9]; each status label sits inside
            // its statusBg image.
            var row = contacts.playersList[i] = Ui<ChatPlayer>(contacts, "Player" + (i + 1));
            row.statusBg = Ui<Image>(row, "statusBg");
            row.status = Label(row.statusBg, "status", "");
        }
        // The notification panel is the only one in this area built active.
        Ui<NotificationPanel>(gui, "NotificationPanel").visibleTime = 5;
    }
}
