/*
 * Drives the main menu's social screens end to end. Each test seeds the test server with accounts
 * and messages, acts through Tap commands, and checks the visible UI (path-and-value lines in
 * Screen) against what the server has stored. A second, online account (Bob) gives the player
 * someone to list, search, message, ignore and inspect. Messages Bob posts through Server.Say only
 * reach the screen through the client's polling, so those checks wait with WaitFor. Logging out
 * and back in checks what has to survive a new session: the name, the avatar and the chosen chat
 * room.
 */
using System.Linq;
using Server;
using UnityEngine;
using Xunit;

/// <summary>Scene "Main", between two accounts: the player's profile, global chat, private messages, other players' profiles.</summary>
public class ChatTests : Play
{
    /// <summary>A second account, logged in on another device and in the menu, so it is online.</summary>
    Account Bob()
    {
        // A session of its own keeps Bob's login apart from the player's; State "menu" is the
        // value J30 expects to read as "In the menu".
        var b = Server.NewAccount("email");
        b.Name = "Bob";
        b.Session = "bob-device";
        b.State = "menu";
        return b;
    }

    /// <summary>Cars "Car0".."Car{n-1}" like the first one, car i with 2 wins and i bot wins.</summary>
    static void AddCars(Account a, int n)
    {
        // The copies share the first car's Data and Settings objects instead of cloning them;
        // their keys are the ids as text, starting at 100.
        var first = a.Cars.Values.First();
        for (int i = 0; i < n; i++)
            a.Cars[(100 + i).ToString()] = new Car { Id = 100 + i, Title = "Car" + i, Data = first.Data, Settings = first.Settings, Flag = "ru", Wins = 2, BotWins = i };
    }

    /// <summary>The titles shown under a path, in order.</summary>
    static string Titles(string under) =>
        string.Join(",", Screen.Where(l => l.StartsWith(under) && l.Contains("/title: ")).Select(l => l.Split(": ")[1]));

    [Fact]
    public void J21_ChangeTheNameAndTheAvatar()
    {
        // Renaming must update both the server account and the client's cached user record. The
        // avatar is saved at 128x128, whatever the photo's 300x200 size and the 0.5 scale.
        var a = EnterMain();
        Tap("open Profile");
        Tap("Profile.nickname = Alice");
        Tap("Profile.SaveNickname");
        Assert.Equal("Alice", a.Name);
        Assert.Equal("Alice", Core.user["name"].ToString());

        Tap("Photos.Take 300 200");
        Tap("Profile.SelectAvatar");
        Assert.Contains("Gui/AvatarEditor/image: [image 300x200]", Screen);
        Tap("AvatarEditor.Scale 0.5");
        Tap("AvatarEditor.Save", 2);
        Assert.DoesNotContain("[AvatarEditor]", Screen);
        Assert.Contains("Gui/Profile/avatar: [image 128x128]", Screen);
        // The 1x1 texture is only a target: LoadImage resizes it to the decoded PNG, so its size
        // shows what the server stored.
        var uploaded = new Texture2D(1, 1);
        Assert.True(uploaded.LoadImage(a.Avatar));
        Assert.Equal((128, 128), (uploaded.width, uploaded.height));

        // Logging in again as the same account makes the name and avatar come from the server; the
        // avatar may load late, hence WaitFor.
        Tap("Profile.Logout", 2);
        LogIn(a.Email);
        Assert.True(InMain());
        Tap("open Profile");
        Assert.Contains("Gui/Profile/nickname: Alice", Screen);
        Assert.True(WaitFor("Gui/Profile/avatar: [image 128x128]"));
        // This compares re-encoded PNG bytes, so it holds only when the shown texture encodes
        // exactly to the stored avatar.
        Assert.Equal(a.Avatar, ((Texture2D)Profile.self.avatar.texture).EncodeToPNG());
    }

    [Fact]
    public void J21_AnEmptyNameRestoresTheOldOneAndACancelledPickKeepsTheAvatar()
    {
        var a = EnterMain();
        Tap("open Profile");
        Tap("Profile.nickname =");
        Tap("Profile.SaveNickname");
        Assert.Contains("Gui/Profile/nickname: " + a.Name, Screen);

        // No photo was taken first, so picking an avatar opens no editor and nothing is uploaded.
        Tap("Profile.SelectAvatar");
        Assert.DoesNotContain("[AvatarEditor]", Screen);
        Assert.Null(a.Avatar);
    }

    [Fact]
    public void J21_ScrollTheCarsAndQuitCompletely()
    {
        // Five cars in all (Buggy plus Car0 to Car3) and four shown at once. After the right taps
        // only the last three show, and one tap left brings back a row of four.
        var a = Server.NewAccount("email");
        AddCars(a, 4);
        EnterMain(a: a);
        Tap("open Profile");
        Assert.Equal("Buggy,Car0,Car1,Car2", Titles("Gui/Profile/container/"));
        Tap("Profile.CarsScrollRight");
        Tap("Profile.CarsScrollRight");
        Tap("Profile.CarsScrollRight");
        Assert.Equal("Car1,Car2,Car3", Titles("Gui/Profile/container/"));
        Tap("Profile.CarsScrollLeft");
        Assert.Equal("Car0,Car1,Car2,Car3", Titles("Gui/Profile/container/"));

        // A complete quit must also forget the stored login: PlayerPrefs loses "email" and the
        // application asks to quit.
        Tap("Profile.CleanCache");
        Tap("Profile.CompleteQuit");
        Assert.True(Application.QuitRequested);
        Assert.False(PlayerPrefs.HasKey("email"));
    }

    [Fact]
    public void J29_TalkInTheGlobalChat()
    {
        // Bob posts to two rooms before the player arrives, so the chat must load the history of
        // the room it opens in (Main); the trade line stays hidden until that room is chosen.
        var b = Bob();
        Server.Say(b, "Anyone for a fight?", room: "main", lang: "en");
        Server.Say(b, "Who trades wheels?", room: "trade", lang: "en");
        var a = EnterMain();
        Tap("open GlobalChat");
        Assert.Contains("Gui/GlobalChat/container/messagePrefab(Clone)/text: Bob: Anyone for a fight?", Screen);
        Assert.Contains("Gui/GlobalChat/Rooms/Caption: Main", Screen);

        Tap("GlobalChat.inputField = Me!");
        Tap("GlobalChat.Send");
        Assert.Contains("Gui/GlobalChat/container/messagePrefab(Clone)/text: " + a.Name + ": Me!", Screen);
        // The newest server record is the player's own message, sent with the room and language
        // the chat opened with.
        var sent = Server.Chat.Last();
        Assert.Equal((a.Id, "main", "en", "Me!"), (sent.From, sent.Room, sent.Lang, sent.Text));

        // Over four more seconds of polling, the player's own message must not be added twice. The
        // ru line never shows, because the player's messages go out as en.
        Server.Say(b, "Go", room: "main", lang: "en");
        Server.Say(b, "Ruhe", room: "main", lang: "ru");
        Assert.True(WaitFor("Bob: Go", 5));
        Host.RunSeconds(4);
        Assert.Equal(1, Screen.Count(l => l.EndsWith(": Me!")));
        Assert.DoesNotContain(Screen, l => l.Contains("Ruhe"));

        // The Send right behind the room change posts nothing, since the newest en record is still
        // Bob's "Go". The input keeps "Me!", which the later Send posts to trade once trade's
        // history has replaced main's.
        Tap("GlobalChat.inputField = Me!", 0);
        Tap("GlobalChat.ChangeRoom 1", 0);
        Tap("GlobalChat.Send", 0);
        Assert.Equal("Go", Server.Chat.Last(n => n.Lang == "en").Text);
        Assert.True(WaitFor("Bob: Who trades wheels?", 5));
        Assert.DoesNotContain(Screen, l => l.Contains("Bob: Go"));
        Tap("GlobalChat.Send");
        Assert.Equal(("trade", "Me!"), (Server.Chat.Last().Room, Server.Chat.Last().Text));

        // The chosen room is remembered: after logging in again the chat reopens in it.
        Tap("open Profile");
        Tap("Profile.Logout", 2);
        LogIn(a.Email);
        Assert.True(InMain());
        Tap("open GlobalChat");
        Assert.True(WaitFor("Bob: Who trades wheels?", 5));
        Assert.DoesNotContain(Screen, l => l.Contains("Bob: Go"));
        Assert.Contains("Gui/GlobalChat/Rooms/Caption: Trade", Screen);
    }

    [Fact]
    public void J29_J30_EmptyMessagesAreNotSent()
    {
        var b = Bob();
        EnterMain();
        Tap("open GlobalChat");
        // Three spaces count as empty in the global chat; the private chat's input is never
        // filled, so both sends must post nothing.
        Tap("GlobalChat.inputField =   ");
        Tap("GlobalChat.Send");
        Tap("close GlobalChat");
        Tap("open ChatContacts");
        Tap("ChatContacts.OnOnlineToggle");
        Tap("ChatPlayer.Chat");
        Tap("ChatPanel.Send");
        Assert.Empty(Server.Chat);
        Assert.DoesNotContain(Screen, l => l.StartsWith("Gui/GlobalChat/container/") || l.StartsWith("Gui/ChatPanel/grid/"));
    }

    [Fact]
    public void J30_MessageAnOnlinePlayerAndReadTheReply()
    {
        var b = Bob();
        var a = EnterMain();
        Tap("open ChatContacts");
        Tap("ChatContacts.OnOnlineToggle");
        Assert.Contains("Gui/ChatContacts/Player1/nameText: Bob", Screen);
        Assert.Contains("Gui/ChatContacts/Player1/statusBg/status: In the menu", Screen);
        // The search filters the online list: "zed" matches nobody, while the partial "Bo" still
        // finds Bob.
        Tap("ChatContacts.OnSearchSubmit zed");
        Assert.DoesNotContain(Screen, l => l.StartsWith("Gui/ChatContacts/Player1/"));
        Tap("ChatContacts.OnSearchSubmit Bo");
        Assert.Contains("Gui/ChatContacts/Player1/nameText: Bob", Screen);
        Tap("ChatPlayer.Chat");
        Tap("ChatPanel.input = Hi Bob");
        Tap("ChatPanel.Send");
        Assert.Contains("Gui/ChatPanel/grid/messagePrefab(Clone)/text: Hi Bob", Screen);
        Assert.Equal((a.Id, b.Id, "Hi Bob"), (Server.Chat[0].From, Server.Chat[0].To, Server.Chat[0].Text));

        Tap("close ChatPanel");
        Tap("ChatContacts.OnContactsToggle");
        // With the Contacts tab showing and the chat panel closed, two messages from Bob must
        // raise the notification panel and a count of 2 on his row.
        Server.Say(b, "Hi!", a.Id);
        Server.Say(b, "Fight?", a.Id);
        Assert.True(WaitFor("Gui/NotificationPanel/text: New messages", 5));
        Assert.True(WaitFor("Gui/ChatContacts/Player1/newMessages: 2", 1));

        // Opening the chat from the notification clears the unread count on screen. Within two
        // seconds it also marks every message from Bob as Read on the server.
        Tap("NotificationPanel.OnPointerClick");
        Assert.Contains("Gui/ChatPanel/grid/messagePrefab(Clone)/text: Fight?", Screen);
        Assert.DoesNotContain(Screen, l => l.Contains("newMessages"));
        Assert.True(WaitFor(() => Server.Chat.All(n => n.From != b.Id || n.Read), 2));
    }

    [Fact]
    public void J30_IgnoreUnignoreAndDeleteAContact()
    {
        var b = Bob();
        var a = EnterMain();
        // Bob's message arrives before the contacts open, so he can be chatted with without
        // switching to the online list.
        Server.Say(b, "Hello", a.Id);
        Tap("open ChatContacts", 4);
        Tap("ChatPlayer.Chat");
        Tap("ChatPanel.Ignore");
        Tap("ConfirmPanel.Ok");
        // Ignores holds ids as text, hence ToString; an ignored player also leaves the contact
        // list.
        Assert.Contains(b.Id.ToString(), Server.Ignores[a.Id]);
        Assert.DoesNotContain("Gui/ChatContacts/Player1/nameText: Bob", Screen);
        // Sending to an ignored player only shows a notice; Server.Chat still holds just Bob's
        // greeting.
        Tap("ChatPanel.input = Still there?");
        Tap("ChatPanel.Send");
        Assert.Contains("Gui/ConfirmPanel/text: You ignore this player.", Screen);
        Assert.Single(Server.Chat);
        Tap("ConfirmPanel.Ok");

        Tap("ChatPanel.Unignore");
        Tap("ConfirmPanel.Ok");
        Assert.Empty(Server.Ignores[a.Id]);
        Assert.Contains("Gui/ChatContacts/Player1/nameText: Bob", Screen);
        // After unignoring, the text typed earlier is still in the input, and this Send delivers
        // it.
        Tap("ChatPanel.Send");
        Assert.Equal("Still there?", Server.Chat.Last().Text);

        // Deleting the contact removes the chat rows and Bob's contact row, and every stored
        // message must list the player's id in Hidden.
        Tap("ChatPanel.Delete");
        Tap("ConfirmPanel.Ok");
        Assert.DoesNotContain(Screen, l => l.StartsWith("Gui/ChatPanel/grid/") || l.StartsWith("Gui/ChatContacts/Player1/"));
        Assert.All(Server.Chat, n => Assert.Contains(a.Id, n.Hidden));
    }

    [Fact]
    public void J31_ViewAnotherPlayersProfile()
    {
        var b = Bob();
        // Wins add up over all of Bob's cars: 3 on the first plus 2 on each of the three added
        // cars gives 9. The added cars' bot wins 0, 1 and 2 already make the 3 shown.
        b.Cars.Values.First().Wins = 3;
        AddCars(b, 3);
        b.Lang = "ru";
        var photo = new Texture2D(64, 64);
        b.Avatar = photo.EncodeToPNG();
        EnterMain();
        Tap("open ChatContacts");
        Tap("ChatContacts.OnOnlineToggle");
        Tap("ChatPlayer.Profile", 2);
        Assert.Contains("Gui/ChatProfile/username: Bob", Screen);
        Assert.Contains("Gui/ChatProfile/lang: ru", Screen);
        Assert.Contains("Gui/ChatProfile/wins: 9", Screen);
        Assert.Contains("Gui/ChatProfile/bot_wins: 3", Screen);
        Assert.Contains("Gui/ChatProfile/avatar: [image 64x64]", Screen);
        Assert.Equal("Buggy,Car0,Car1", Titles("Gui/ChatProfile/grid/"));
        // Collects every sprite renderer under the profile's car previews; NotEmpty comes first,
        // so Assert.All cannot pass on an empty list.
        var sprites = Object.FindObjectsOfType<ChatProfileCar>().SelectMany(c => c.GetComponentsInChildren<SpriteRenderer>()).ToList();
        Assert.NotEmpty(sprites);
        Assert.All(sprites, r => Assert.Equal("After Car", r.sortingLayerName));
        // Four cars and three shown at once: two right taps move the view only one car along, to
        // the last three, and one tap left returns to the start.
        Tap("ChatProfile.CarsScrollRight");
        Tap("ChatProfile.CarsScrollRight");
        Assert.Equal("Car0,Car1,Car2", Titles("Gui/ChatProfile/grid/"));
        Tap("ChatProfile.CarsScrollLeft");
        Assert.Equal("Buggy,Car0,Car1", Titles("Gui/ChatProfile/grid/"));
    }
}
