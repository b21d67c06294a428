/*
 * Exercises online play: the lobby and random matching, offers from other players, the bot
 * fallback after a wait, region choice, king of the hill rounds, and ratings. Online brings an
 * account into the main menu and then waits for the lobby to join region eu. Other seeds extra
 * server accounts, each with a single car, that play the remote side. Tests set up server state
 * first, such as hill rounds, win tables and month ends, because the menu reads it while loading.
 * They then drive both sides through Tap calls on the local GUI and on Remote.
 */
using System.Collections.Generic;
using System.Linq;
using Server;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Online play through the Photon stand-in: random matches, offers, the bot fallback, regions, king of the hill, ratings.</summary>
public class OnlineTests : Play
{
    /// <summary>
    /// Both properties look the object up again on every access, so they always reflect the
    /// currently loaded scene.
    /// </summary>
    static BattlesList Battles => BattlesList.self;
    static HillKing Hill => Object.FindObjectOfType<HillKing>();

    /// <summary>The main menu, once the lobby has joined Photon (region eu) and shown the online counts.</summary>
    Account Online(Account a = null)
    {
        a = EnterMain(a: a);
        // Reaching the main menu is not enough here: offers and rooms need the lobby joined and
        // the region text showing EU.
        Assert.True(WaitFor(() => PhotonNetwork.insideLobby && Shows("Gui/BattlesList/regionText: EU")));
        return a;
    }

    Account Other(string name, int mmr = 0)
    {
        var a = Server.NewAccount("email");
        a.Name = name;
        // Single requires that each new account starts with exactly one car.
        a.Cars.Values.Single().Mmr = mmr;
        return a;
    }

    [Fact]
    public void J23_RandomMatchOpensARoomThatTheNextPlayerJoins()
    {
        var a = Online();
        Tap("BattlesList.RandomMatch");
        var room = Server.Rooms.Single();
        // Type 0 is a plain random match, while the hill battle at the later test opens type 1.
        // The room stays open until a second player arrives.
        Assert.Equal((a, 0, false), (room.Host, room.Type, room.Closed));
        Assert.Equal(room.Id, PhotonNetwork.room.CustomProperties["id"]);
        Assert.True(Battles.cancelButton.activeSelf);
        Tap("Remote.RandomMatch Alice", 0);
        Assert.True(WaitFor(() => Scene == "War"));
        Assert.Equal(2, PhotonNetwork.room.PlayerCount);
        // The second player joining closes the server room and records that player as its guest.
        Assert.Equal((true, Remote.Account), (room.Closed, room.Guest));
    }

    [Fact]
    public void J23_RandomMatchJoinsTheOfferOfAPlayerWhoseIdStartsWithOurs()
    {
        var a = Server.NewAccount("email");
        // Our account is created first and gets id 1, as the assertion below on Core.userID shows.
        // The loop adds eight more, so "Ten" becomes account 10, whose id starts with ours. Random
        // match must then join its room "10_1" instead of opening one.
        for (int i = 2; i < 10; i++) Server.NewAccount("email");
        Other("Ten");
        Online(a);
        Tap("Remote.RandomMatch Ten", 0);
        Tap("BattlesList.RandomMatch");
        Assert.Equal(("1", "10_1"), (Core.userID, PhotonNetwork.room?.Name));
        Tap("Remote.LoadMatch");
        Assert.True(WaitFor(() => Scene == "War"));
        Assert.Equal((true, a), (Server.Rooms.Single().Closed, Server.Rooms.Single().Guest));
    }

    [Fact]
    public void J23_J35_J38_AcceptAnOfferAndWinTheOnlineMatch()
    {
        var a = Online();
        int silver = a.Silver;
        Tap("Remote.RandomMatch Alice");
        // Offers only appear after an online-info refresh, hence the wait of up to 12.
        Assert.True(WaitFor("Gui/BattlesList/Offers/Bid1/player: Alice", 12));
        Assert.Contains("Gui/BattlesList/Offers/Bid1/level: 7 lvl", Screen);
        Tap("BattleBid.TakeBid");
        Assert.True(PhotonNetwork.inRoom);
        Tap("Remote.LoadMatch");
        Tap("Remote.SendCar", 3);
        Assert.Contains("Gui/Health0/Name: Alice 7 lvl", Screen);
        Assert.Contains("Gui/Health1/Name: " + a.Name + " 7 lvl", Screen);
        Tap("Remote.Ready", 0);
        Assert.True(WaitFor(() => MatchController.self.state == MatchState.InProgress, 15));
        Assert.Equal("battle", a.State);
        Tap("Remote.Leave", 2);
        Assert.Contains("Gui/WinMessage/Rating: Rating 0 (+10)", Screen);
        var car = a.Cars.Values.Single();
        // A win from mmr 0 gives +10 mmr, one win and 100 silver. The loser's mmr stays at 0, and
        // the hangar's current car already shows the new 10.
        Assert.Equal((10, 1, silver + 100, 0), (car.Mmr, car.Wins, a.Silver, Remote.Account.Cars.Values.Single().Mmr));
        Assert.Equal("10", Hangar.currentCar["mmr"].ToString());
        Assert.True(WaitFor(() => Scene == "Main"));
    }

    [Fact]
    public void J23_WeGiveUpAndTheOtherPlayersClientReportsItsWin()
    {
        var car = Online().Cars.Values.Single();
        car.Mmr = 20;
        Tap("Remote.RandomMatch Alice");
        Assert.True(WaitFor("Gui/BattlesList/Offers/Bid1/player: Alice", 12));
        Tap("BattleBid.TakeBid");
        Tap("Remote.LoadMatch");
        Tap("Remote.SendCar", 3);
        Tap("Remote.Ready", 0);
        Assert.True(WaitFor(() => MatchController.self.state == MatchState.InProgress, 15));
        Tap("open SettingsMenu");
        Tap("SettingsMenu.GiveUp", 0);
        Tap("Remote.Win");
        var alice = Remote.Account.Cars.Values.Single();
        // After giving up at mmr 20, our car drops to 15. The remote winner goes from 0 to 10 with
        // one win, and we record none.
        Assert.Equal((15, 10, 1, 0), (car.Mmr, alice.Mmr, alice.Wins, car.Wins));
    }

    [Fact]
    public void J23_AnOfferItsHostLeftExpiresAndRandomMatchOpensOurs()
    {
        var a = Online();
        // The wait passed here covers an offer's expiry time plus one online-info refresh.
        Tap("Remote.RandomMatch Alice", GameSettings.BattleExpirationTime + GameSettings.UpdateOnlineInfoFrequency);
        Assert.True(WaitFor("Gui/BattlesList/Offers/Bid1/player: Alice", 12));
        Tap("Remote.Leave", GameSettings.BattleExpirationTime + GameSettings.UpdateOnlineInfoFrequency);
        // Once the host leaves and the same span passes, the offer is gone. Random match must then
        // open our own room, not join a stale one.
        Assert.False(Shows("Gui/BattlesList/Offers/Bid1/player: Alice"));
        Tap("BattlesList.RandomMatch");
        Assert.True(PhotonNetwork.inRoom);
        Assert.Equal((a, false), (Server.Rooms.Last().Host, Server.Rooms.Last().Closed));
    }

    [Fact]
    public void J23_CancelTheMatchThenABotStandsInAfterTheWait()
    {
        Online();
        Tap("BattlesList.RandomMatch");
        Tap("BattlesList.CancelMatch");
        Assert.False(PhotonNetwork.inRoom);
        Assert.True(Server.Rooms[0].Closed);
        Assert.True(Battles.randomButton.activeSelf);
        // If nobody joins within MaxRoomWaitTime, a bot match starts. The second room is then
        // closed with no guest.
        Tap("BattlesList.RandomMatch", GameSettings.MaxRoomWaitTime + 1);
        Assert.True(WaitFor(() => Scene == "War"));
        Assert.True(MatchController.matchWithBot && MatchController.simulateEnemy);
        Assert.True(WaitFor(() => MatchController.self.state == MatchState.InProgress, 15));
        Assert.Equal((true, null), (Server.Rooms[1].Closed, Server.Rooms[1].Guest));
    }

    [Fact]
    public void J23_J25_BattlesWantAnOfferInRangeAFinishedCarAndARunningRound()
    {
        // Three refusals in a row: an unfinished car, an offer whose level 5 is out of our car's
        // range, and a hill round that is over. Assert.Single proves none of them opened a room.
        Remote.HillRound(7, over: true);
        Other("Alice").Cars.Values.Single().Rating = 5;
        Online();
        Tap("touch Driver");
        Tap("Hangar.RemoveActiveDetail");
        Tap("BattlesList.RandomMatch");
        Assert.Contains("Gui/ConfirmPanel/text: The car is not finished.", Screen);
        Tap("ConfirmPanel.Ok");
        Tap("Remote.RandomMatch Alice");
        Assert.True(WaitFor("Gui/BattlesList/Offers/Bid1/level: 5 lvl", 12));
        Tap("BattleBid.TakeBid");
        Assert.Contains("Gui/ConfirmPanel/text: Your car's rating is out of range for this battle.", Screen);
        Assert.False(PhotonNetwork.inRoom);
        Tap("ConfirmPanel.Ok");
        Tap("open HillKing");
        Tap("HillKing.ToBattle");
        Assert.Contains("Gui/ConfirmPanel/text: King of the Hill has not started.", Screen);
        Assert.Single(Server.Rooms);
    }

    [Fact]
    public void J24_ChooseTheServerRegion()
    {
        var a = Online();
        Tap("open RegionsWindow");
        Tap("RegionsWindow.Open");
        // The window lists 8 regions. Switching to index 1 must update both the server's record
        // for the account and the client's region.
        Assert.Equal(8, Object.FindObjectsOfType<RegionPanel>().Length);
        Assert.Contains("Gui/RegionsWindow/grid/RegionPanel(Clone)/Region: USA, East", Screen);
        Assert.Contains("Gui/RegionsWindow/grid/RegionPanel(Clone)/Ping: 110", Screen);
        Tap("RegionPanel[1].Switch", 2);
        Assert.Equal(("us", CloudRegionCode.us), (Server.Regions[a], BattlesList.CloudRegion));
        Assert.Contains("Gui/BattlesList/regionText: US", Screen);
        Tap("open PhotonRegionDropdown");
        Tap("PhotonRegionDropdown.Refresh", 2);
        Assert.Contains("Gui/PhotonRegionDropdown/Dropdown/Caption: Europe: 35 ms", Screen);
        // Dropdown entry 7 selects region kr, and the ping shown changes to 200.
        Tap("PhotonRegionDropdown.ChangeServer 7", 2);
        Assert.Equal("kr", Server.Regions[a]);
        Assert.Contains("Gui/BattlesList/pingText: 200", Screen);
    }

    [Fact]
    public void J25_KingOfTheHillRoundBattleAndStandings()
    {
        Remote.HillRound(7);
        var a = Online();
        Tap("open HillKing");
        Assert.Contains("Gui/HillkingCounter/level: LVL 7", Screen);
        Assert.Contains("Gui/HillKing/TimerDest: Ends in", Screen);
        Tap("HillKing.ToBattle");
        Assert.Equal(1, Server.Rooms.Single().Type);
        Tap("close HillKing");
        Tap("open HillKing");
        // While our hill room waits, only cancel is offered on reopening the panel.
        Assert.Equal((false, true), (Hill.battleButton.activeSelf, Hill.cancelButton.activeSelf));
        // The trailing 1 makes the remote player join the hill match type, not a plain one.
        Tap("Remote.RandomMatch Alice 1", 0);
        Assert.True(WaitFor(() => Scene == "War"));
        Tap("Remote.Leave", 2);
        Assert.True(WaitFor(() => Scene == "Main"));
        Tap("open HillKing", 2);
        Assert.Contains("Gui/HillKing/Rating1/player: " + a.Name, Screen);
        Assert.Contains("Gui/HillKing/Rating1/wins: 1", Screen);
        // One win in the running round puts us first, with bounty 14 shown beside it.
        Assert.Contains("Gui/HillKing/Rating1/bounty: 14", Screen);
        Assert.Contains("Gui/HillKing/Rating2/player: Alice", Screen);
        Assert.Contains("Gui/HillKing/playersCount: 2", Screen);
    }

    [Fact]
    public void J25_AFinishedRoundPaysItsBountyOnce()
    {
        Remote.HillRound(7, over: true);
        var a = Other("Bob");
        // The win counts are seeded under region eu and the key 6. With 3 wins this account can
        // collect a bounty of 14 from the finished round.
        Server.HillWins[("eu", 6)] = new Dictionary<Account, int> { [Other("Alice")] = 1, [a] = 3 };
        Online(a);
        int silver = a.Silver;
        Tap("open HillKing");
        Assert.Contains("Gui/HillKing/GetReward/Amount: 14", Screen);
        Tap("HillKing.GetBounty");
        Assert.False(Shows("GetReward"));
        Assert.Equal(silver + 14, a.Silver);
        Assert.True(WaitFor("Gui/MainMenu/silver: " + a.Silver));
        // A second claim must leave silver unchanged, so the bounty pays only once.
        Tap("HillKing.GetBounty");
        Assert.Equal(silver + 14, a.Silver);
    }

    [Fact]
    public void J25_APlayerWithOurWinsKeepsHisNameAboveUs()
    {
        Remote.HillRound(7);
        var a = Other("Bob");
        // With wins tied at 2, the assertions expect the other player listed above us.
        Server.HillWins[("eu", 6)] = new Dictionary<Account, int> { [Other("Alice")] = 2, [a] = 2 };
        Online(a);
        Tap("open HillKing");
        Assert.Contains("Gui/HillKing/Rating1/player: Alice", Screen);
        Assert.Contains("Gui/HillKing/Rating2/player: Bob", Screen);
    }

    [Fact]
    public void J28_RatingsAndTheMonthlyBounty()
    {
        var a = Other("Bob", 120);
        Other("Alice", 150);
        Other("Carol", 20);
        // Ending the month fixes the standings used for the bounty. Bob, at mmr 120, ranks second
        // and can claim 12 gold and 120 silver.
        Server.EndMonth();
        Online(a);
        int gold = a.Gold;
        Assert.Contains("Gui/RatingsBounty/Gold: 12", Screen);
        Assert.Contains("Gui/RatingsBounty/Silver: 120", Screen);
        Tap("open Ratings");
        Tap("Ratings.GetBounty 1");
        Assert.Equal(gold + 12, a.Gold);
        Assert.DoesNotContain("[RatingsBounty]", Screen);
        Tap("Ratings.Open");
        var rows = Object.FindObjectsOfType<RatingPanel>();
        Assert.Equal(new[] { "1 150 Alice", "2 120 Bob", "3 20 Carol" }, rows.Select(r => r.rating.text + " " + r.mmr.text + " " + r.user.text));
        Assert.Contains("Gui/Ratings/position: 2", Screen);
        // The first page cannot page up.
        Assert.False(rows[0].GetComponentInParent<Ratings>().pageUp.interactable);
        Tap("Ratings.SetGlobal 0");
        // Without a fitted flag the local ranking is empty and has no position.
        Assert.Contains("Gui/Ratings/position: -", Screen);
        Assert.Empty(Object.FindObjectsOfType<RatingPanel>());
    }

    [Fact]
    public void J19_J28_J35_AFittedFlagGivesTheLocalRankingAndShowsInABotMatch()
    {
        Other("Bob", 120);
        Other("Alice", 150).Cars.Values.Single().Flag = "us";
        EnterMain(a: Other("Me", 50));
        Tap("HangarDetails.SetActiveTab 3");
        Tap("HangarDetails.SetSubCategory 6");
        Tap("HangarItem.Click");
        Tap("touch Flag");
        // Fitting the flag detail writes "flag" into slot "6" of the edited car.
        Assert.Equal("flag", Hangar.editedCar["car"]["h"]["6"].ToString());
        Tap("open Ratings");
        Tap("Ratings.Open");
        Tap("Ratings.SetGlobal 0");
        var rows = Object.FindObjectsOfType<RatingPanel>();
        // The local list drops the account with flag "us". Ranks are renumbered, so Me at mmr 50
        // comes second.
        Assert.Equal(new[] { "1 120 Bob ru", "2 50 Me ru" }, rows.Select(r => r.rating.text + " " + r.mmr.text + " " + r.user.text + " " + (r.flag.gameObject.activeSelf ? r.flag.sprite.name : "")));
        Assert.Contains("Gui/Ratings/position: 2", Screen);

        Tap("close Ratings");
        Tap("open BotsWindow");
        Tap("BotsWindow.Select 0", 3);
        var me = MatchController.self.vehicles[0];
        // The flag sprite shows both on our vehicle in the bot match and on its health bar.
        Assert.Equal("ru", me.flag.spriteRenderer.sprite.name);
        Assert.Equal("ru", Object.FindObjectsOfType<UIHealth>().Single(h => h.vehicle == me && h.flag.gameObject.activeSelf).flag.sprite.name);
    }

    [Fact]
    public void RegainingFocusRefreshesTheHillAndReconnectsTheLobby()
    {
        Remote.HillRound(7);
        Online();
        Tap("open HillKing");
        Server.HillWins[("eu", 6)] = new Dictionary<Account, int> { [Other("Alice")] = 2 };
        // ApplicationStarted plays the part of focus returning: it reloads the hill standings, and
        // later it reconnects the lobby after a disconnect.
        Host.ApplicationStarted();
        Host.RunSeconds(1);
        Assert.Contains("Gui/HillKing/Rating1/player: Alice", Screen);
        PhotonNetwork.Disconnect();
        Host.RunSeconds(1);
        Host.ApplicationStarted();
        Assert.True(WaitFor(() => PhotonNetwork.insideLobby));
    }
}
