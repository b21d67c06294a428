/*
 * Exercises the garage and laboratory against the test server. Each test makes a fresh account,
 * may change it before login, and taps through the hangar, lab and profile panels. It then checks
 * the server's Account and Car records, the client's Hangar and Core state, PlayerPrefs and the
 * Screen lines. A part in Car.Details is a text "a-b": the first number rises with buying and
 * falls with selling, and the second rises with upgrading. The balance differences show a new
 * account starting with 2000 silver, 50 gold and 10 crystal, so each price can be read from a
 * change.
 */
using System.Linq;
using System.Threading;
using Server;
using UnityEngine;
using Xunit;

/// <summary>Scene "Main", the garage and laboratory: cars, parts, builds, research, shop, voice lines, flag.</summary>
public class GarageTests : Play
{
    /// <summary>
    /// Enter sets this, and every other member reads it, so Enter must run first in each test.
    /// </summary>
    Account account;

    /// <summary>
    /// Looks up the server's record of the car the hangar has selected, so it cannot be read while
    /// that car is missing from the account. J11_J13 therefore keeps its own reference while it
    /// removes the car.
    /// </summary>
    Car Car => account.Cars[Hangar.SelectedCarID];

    /// <summary>Logs in an account that the setup may change first (currencies, owned parts).</summary>
    void Enter(System.Action<Account, Car> setup = null)
    {
        // The setup changes the server records before EnterMain, so the client loads the changed
        // balances and parts at login.
        account = Server.NewAccount("email");
        setup?.Invoke(account, account.Cars.Values.First());
        EnterMain(a: account);
    }

    /// <summary>Opens the laboratory on one of its lists (0 owned, 1 shop, 2 research) and a part category.</summary>
    void Lab(int list, int category)
    {
        Tap("open Laboratory");
        Tap("TabsScroller.ShowTab " + list);
        Tap("Laboratory.SetActiveTab " + category);
    }

    /// <summary>Selects the only part of a hangar sub-category (tab 1: 1 ranged, 2 melee; tab 3: 5 drivers).</summary>
    void SelectPart(int tab, int sub)
    {
        Tap("HangarDetails.SetActiveTab " + tab);
        Tap("HangarDetails.SetSubCategory " + sub);
        Tap("HangarItem.Click");
    }

    /// <summary>
    /// Compares against Localization.Get for the key, so the check follows whichever language is
    /// active.
    /// </summary>
    static bool Says(string key) => Shows("Gui/ConfirmPanel/text: " + Localization.Get(key));

    /// <summary>The confirm panel shows this message; the player taps OK.</summary>
    void Confirm(string key)
    {
        // The key doubles as the failure message, so a wrong panel names the message that was
        // expected.
        Assert.True(Says(key), key);
        Tap("ConfirmPanel.Ok");
    }

    [Fact]
    public void J11_OpenTheGarageAndSwitchCars()
    {
        Enter();
        Assert.Contains("Gui/Hangar/Title: Buggy", Screen);
        Assert.Contains("Gui/Hangar/carLevel: 7", Screen);
        Assert.Contains("Gui/HangarDetails/grid/HangarItem(Clone)/Count: x0", Screen);
        Tap("open Profile");
        Tap("ProfileCar[1].Buy");
        Tap("ConfirmPanel.Ok");
        string first = Hangar.SelectedCarID, second = account.Cars.Keys.Single(k => k != first);

        // The rename is not saved first. Clicking the second car must save it to the first car
        // before switching, and the switch must also reach the Photon player's "car" property.
        Tap("Hangar.editingVehicleTitle = Racer");
        Tap("ProfileCar[1].OnPointerClick");

        Assert.Equal("Racer", account.Cars[first].Title);
        Assert.Equal(second, Hangar.SelectedCarID);
        Assert.Equal(second, PhotonNetwork.player.CustomProperties["car"]);
        Assert.Contains("Gui/Hangar/Title: Buggy", Screen);
        Assert.Equal(2, Screen.Count(l => l.StartsWith("Gui/Profile/container/profileCarPrefab(Clone)/title")));
    }

    [Fact]
    public void J12_FitAPartToTheCar()
    {
        // The account owns one axe ("1-1"). Fitting it into slot 5 raises the level from 7 to 9
        // and leaves none free (x0). The edit is kept locally under edited_cars_ and the account
        // id until saved.
        Enter((a, car) => car.Details["axe"] = "1-1");
        SelectPart(1, 2);
        Tap("touch Melee");
        Assert.Equal("axe", Hangar.editedCar["car"]["h"]["5"].ToString());
        Assert.Contains("Gui/Hangar/carLevel: 9", Screen);
        Assert.Contains("Gui/HangarDetails/grid/HangarItem(Clone)/Count: x0", Screen);
        Assert.Contains("\"5\":\"axe\"", PlayerPrefs.GetString("edited_cars_" + account.Id));

        // Removing the axe writes "0" to slot 5; the level drops back to 7 and the free count
        // returns to x1.
        Tap("touch Melee");
        Tap("Hangar.RemoveActiveDetail");
        Assert.Equal("0", Hangar.editedCar["car"]["h"]["5"].ToString());
        Assert.Contains("Gui/Hangar/carLevel: 7", Screen);
        Assert.Contains("Gui/HangarDetails/grid/HangarItem(Clone)/Count: x1", Screen);
    }

    [Fact]
    public void J13_SaveTheCar()
    {
        Enter((a, car) => car.Details["axe"] = "1-1");
        Tap("Hangar.editingVehicleTitle = Racer");
        SelectPart(1, 2);
        Tap("touch Melee");
        // A save copies the title, parts and rating to the server record and to Core.cars, and
        // drops the local copy.
        Tap("Hangar.SaveCar");
        Assert.Equal("Racer", Car.Title);
        Assert.Equal("axe", Car.Data["h"]["5"].ToString());
        Assert.Equal(9, Car.Rating);
        Assert.Equal("9", Core.cars[Hangar.SelectedCarID]["rating"].ToString());
        Assert.False(PlayerPrefs.HasKey("edited_cars_" + account.Id));

        // The axe was sold elsewhere: the server refuses the car, the edits are dropped and it reloads.
        Tap("touch Melee");
        Tap("Hangar.RemoveActiveDetail");
        Tap("HangarItem.Click");
        // Removing and refitting the axe marks the car edited again, so the save is really tried.
        // Afterwards slot 5 reads axe both on the server (from the first save) and in the hangar,
        // which takes the server record.
        Car.Details["axe"] = "0-1";
        Tap("touch Melee");
        Tap("Hangar.SaveCar");
        Assert.Equal("axe", Car.Data["h"]["5"].ToString());
        Assert.Equal("axe", Hangar.editedCar["car"]["h"]["5"].ToString());
        Assert.False(Hangar.carEdited);
    }

    [Fact]
    public void J11_J13_SwitchingCarsWhenTheSaveFails()
    {
        Enter((a, car) => car.Details["axe"] = "1-1");
        Tap("open Profile");
        Tap("ProfileCar[1].Buy");
        Tap("ConfirmPanel.Ok");
        string first = Hangar.SelectedCarID, second = account.Cars.Keys.Single(k => k != first);
        var car = account.Cars[first];

        // The server refuses the save (it has lost the car for a moment): the edited car stays, to be saved again.
        Tap("Hangar.editingVehicleTitle = Racer");
        // Removing the server record is what makes the save on switching fail. The selection and
        // the PlayerPrefs copy are checked before the record is put back.
        account.Cars.Remove(first);
        Tap("ProfileCar[1].OnPointerClick");
        Assert.Equal(first, Hangar.SelectedCarID);
        Assert.True(PlayerPrefs.HasKey("edited_cars_" + account.Id));
        account.Cars[first] = car;
        Tap("Hangar.SaveCar");
        Assert.Equal("Racer", car.Title);
        Assert.Equal(first, Hangar.SelectedCarID);

        // The fitted axe was sold elsewhere: the edits are dropped and the switch still happens.
        SelectPart(1, 2);
        Tap("touch Melee");
        // The axe's count drops to 0 after it is fitted, so the save on switching is refused. Slot
        // 5 on the server still reads "0", because the earlier save never held the axe.
        car.Details["axe"] = "0-1";
        Tap("ProfileCar[1].OnPointerClick");
        Assert.Equal(second, Hangar.SelectedCarID);
        Assert.False(Hangar.carEdited);
        Assert.Equal("0", car.Data["h"]["5"].ToString());
    }

    [Fact]
    public void J13_ASaveCutOffByAnEndedSessionIsSavedAtTheNextLoginAndSavingStillWorks()
    {
        Enter();
        // The player logged in on another device: the save is refused and the game logs in again.
        Tap("Hangar.editingVehicleTitle = Racer");
        // Changing Session makes the client's session stale. InMain(1) waits for the new login,
        // after which Racer is on the server, and the Runner save shows that the fresh session
        // works.
        account.Session = "other-device";
        Tap("Hangar.SaveCar");
        Assert.True(InMain(1));
        Assert.Equal("Racer", Car.Title);
        Tap("Hangar.editingVehicleTitle = Runner");
        Tap("Hangar.SaveCar");
        Assert.Equal("Runner", Car.Title);
    }

    [Fact]
    public void J14_SavedBuilds()
    {
        Enter((a, car) => car.Details["axe"] = "1-1");
        // Tab 4 is the builds list. Saving the unchanged car stores one build of level 7, and
        // saving the same build again is refused as build_exists.
        Tap("HangarDetails.SetActiveTab 4");
        Assert.Contains("[CarBuilds]", Screen);
        Tap("CarBuild.Save");
        Assert.Single(Car.Builds);
        Assert.Contains("Gui/CarBuilds/grid/itemPrefab(Clone)/level: 7 lvl", Screen);
        Tap("CarBuild.Save");
        Confirm("build_exists");

        Tap("open HangarDetails");
        SelectPart(1, 2);
        Tap("touch Melee");
        Tap("HangarDetails.SetActiveTab 4");
        // The axe build goes into the second slot; loading build 0 puts the empty slot 5 back on
        // the edited car.
        Tap("CarBuild[1].Save");
        Assert.Equal(2, Car.Builds.Count);
        Tap("CarBuild[0].OnPointerClick");
        Assert.Equal("0", Hangar.editedCar["car"]["h"]["5"].ToString());

        // Deleting build 0 leaves only the axe build, and just one level line stays on the builds
        // screen.
        Tap("CarBuild[0].Delete");
        Confirm("delete_build_confirm");
        Assert.Equal("axe", Car.Builds.Single()["h"]["5"].ToString());
        Assert.Single(Screen, l => l.EndsWith("lvl") && l.StartsWith("Gui/CarBuilds"));
    }

    [Fact]
    public void J15_ResearchAPartAndRushIt()
    {
        Enter();
        Lab(2, 1);
        // Researching the axe costs 60 silver (2000 to 1940) and adds a third field to its
        // count-level text while it runs.
        Tap("LabItem.Action");
        Confirm("research_confirm");
        Assert.StartsWith("0-1-", Car.Details["axe"]);
        Assert.Equal(1940, account.Silver);
        Assert.Contains("[ResearchingDetail]", Screen);

        Tap("Laboratory.SetActiveTab 0");
        // Only one research may run at a time, even in another category.
        Tap("LabItem.Action");
        Confirm("another_research_in_progress");

        // The login's clock offset is whole seconds, so just after the start 61 s (2 gold) may be left.
        Assert.True(SpinWait.SpinUntil(() => Hangar.currentDetails["axe"].researchEndTime - CWUtils.GetTimeStamp() <= 60, 2000));
        // Rushing costs 1 gold (50 to 49) and finishes the part as "0-1", with count 0 and level
        // 1.
        Tap("Laboratory.FinishCurrentResearch");
        Assert.Contains("Gui/ConfirmPanel/Gold/Amount: 1", Screen);
        Confirm("finish_research_confirm");
        Assert.Equal("0-1", Car.Details["axe"]);
        Assert.Equal(49, account.Gold);
        Assert.DoesNotContain("[ResearchingDetail]", Screen);

        // This research costs 2 crystal (10 to 8). Frames run until it ends on its own within 10
        // seconds, after which the shop lists an item at 150.
        Tap("LabItem.Action");
        Confirm("research_confirm");
        Assert.Equal(8, account.Crystal);
        Assert.True(SpinWait.SpinUntil(() => { Host.Frame(); return !Shows("[ResearchingDetail]"); }, 10000));
        Tap("TabsScroller.ShowTab 1");
        Assert.Contains("Gui/Laboratory/LabPanelShop/grid/LabItem(Clone)/Buy/Price: 150", Screen);
    }

    [Fact]
    public void J16_BuyUpgradeAndSellParts()
    {
        Enter();
        // Two buys of 40 silver each take the crossbow from one owned to three ("3-1") and silver
        // from 2000 to 1920. Only the first buy's message is checked, and a third buy is refused
        // at the limit of 3.
        Lab(1, 1);
        Tap("LabItem.ShowInfo");
        Tap("ShopInfoPanel.Action");
        Confirm("buy_detail_confirm");
        Tap("ShopInfoPanel.Action");
        Tap("ConfirmPanel.Ok");
        Assert.Equal("3-1", Car.Details["crossbow"]);
        Assert.Equal(1920, account.Silver);
        Tap("ShopInfoPanel.Action");
        Confirm("detail_max_count");
        Tap("close ShopInfoPanel");
        Tap("close Laboratory");

        Tap("open HangarDetails");
        SelectPart(1, 1);
        Assert.Contains("Gui/HangarDetails/grid/HangarItem(Clone)/Count: x2", Screen);
        // x2 are free because the third crossbow is fitted in slot 4. Upgrading raises the level
        // of all of them ("3-2"), and the fitted entry becomes crossbow-2.
        Tap("Hangar.InfoSelectedDetail");
        Tap("LabDetailsPanel.Upgrade");
        Confirm("upgrade_detail_confirm");
        Assert.Equal("3-2", Car.Details["crossbow"]);
        Assert.Equal("crossbow-2", Hangar.editedCar["car"]["h"]["4"].ToString());

        // Selling two returns 20 silver each: 1920 minus the 50 upgrade plus 40 gives 1910,
        // leaving "1-2".
        Tap("NumInput.input = 2");
        Tap("LabDetailsPanel.Sell");
        Assert.Contains("Gui/ConfirmPanel/Silver/Amount: 40", Screen);
        Confirm("sell_detail_confirm");
        Assert.Equal("1-2", Car.Details["crossbow"]);
        Assert.Equal(1910, account.Silver);
        // With one crossbow left, fitted in slot 4, the hangar refuses the sale.
        Tap("Hangar.SellSelectedDetail");
        Assert.True(Says("cant_sell_detail"));
    }

    [Fact]
    public void SellingAPartRefundsItsBuyPriceOnly()
    {
        Enter((a, car) => car.Details["truck"] = "1-1");
        Lab(0, 0);
        Tap("LabItem[1].Action");
        Assert.Contains("Gui/ConfirmPanel/Silver/Amount: 75", Screen);
        Assert.False(Shows("ConfirmPanel/Crystal"));
        Confirm("sell_detail_confirm");
        // Crystal stays at the starting 10, so the sale refunds silver and no crystal.
        Assert.Equal(10, account.Crystal);
        Assert.Equal("0-1", Car.Details["truck"]);
    }

    [Fact]
    public void SellingTheLastOfAPartTakesItOffTheGrid()
    {
        Enter((a, car) => car.Details["axe"] = "1-1");
        SelectPart(1, 2);
        Tap("Hangar.SellSelectedDetail");
        Confirm("sell_detail_confirm");
        Assert.Equal("0-1", Car.Details["axe"]);
        Assert.False(Shows("Gui/HangarDetails/grid/HangarItem(Clone)/Count"));
    }

    [Fact]
    public void ConfirmsShowTheirOwnAmountsAndMessagesNone()
    {
        Enter();
        Lab(2, 0);
        Tap("LabItem.Action");
        Assert.Contains("Gui/ConfirmPanel/Crystal/Amount: 2", Screen);
        Assert.False(Shows("ConfirmPanel/Gold"));
        Tap("ConfirmPanel.Cancel");
        Tap("TabsScroller.ShowTab 0");
        // After Cancel, a part that cannot be sold gets a confirm with the message alone, with no
        // amount rows left over from the research confirm.
        Tap("LabItem.Action");
        Assert.True(Says("cant_sell_detail"));
        Assert.Single(Screen, l => l.StartsWith("Gui/ConfirmPanel/"));
    }

    [Fact]
    public void J17_ReadAPartsDetails()
    {
        Enter();
        // For the starting crossbow: 1 owned of at most 3, an upgrade costing 50 silver, and a
        // stat line showing 40 and 50 in two colors.
        SelectPart(1, 1);
        Tap("Hangar.InfoSelectedDetail");
        Assert.Contains("[LabDetailsPanel]", Screen);
        Assert.Contains("Gui/LabDetailsPanel/countText: 1/3", Screen);
        Assert.Contains("Gui/LabDetailsPanel/UpgradeSilver/Amount: 50", Screen);
        Assert.Contains("Gui/LabDetailsPanel/grid/linePrefab(Clone)/value: <color=#FFC800FF>40</color> / <color=#FFFFFFFF>50</color>", Screen);
        Tap("LabDetailsPanel.Hide");
        Assert.DoesNotContain("[LabDetailsPanel]", Screen);

        Lab(0, 1);
        Tap("LabItem.ShowInfo");
        Assert.Contains("Gui/ShopInfoPanel/title: Crossbow", Screen);
        Assert.Contains("Gui/ShopInfoPanel/description: Shoots bolts.", Screen);
        Assert.Contains("Gui/ShopInfoPanel/price: 20", Screen);
        Assert.Contains("Gui/ShopInfoPanel/Value0: 40", Screen);

        // The description has no Russian text: none is shown, not the English one from before.
        Tap("open SettingsMenu");
        Tap("SettingsMenu.NextLang");
        Tap("LabItem.ShowInfo");
        Assert.False(Shows("Gui/ShopInfoPanel/description"));
    }

    [Fact]
    public void J18_ChooseAndBuyDriverVoiceLines()
    {
        Enter();
        // Tab 3, sub-category 5 holds the pilot; its voice lines for sale are priced 10.
        SelectPart(3, 5);
        Tap("Hangar.InfoSelectedDetail");
        Assert.Contains("Gui/LabDetailsPanel/phrasesGrid/LabDetailsPhraseCategory(Clone)/Grid/LabDetailPhrase(Clone)/Buy/Price: 10", Screen);
        // Choosing a voice line only edits the car's settings and marks the car edited; the server
        // gets it at SaveCar.
        Tap("LabDetailPhrase[2].Check 1");
        Assert.Equal("[\"ph_easy\"]", Hangar.editedCar["settings"]["phrases"]["pilot"].ToJson());
        Assert.True(Hangar.carEdited);

        // Buying ph_hi costs 10 silver (2000 to 1990) and reaches Car.Phrases at once, without a
        // save.
        Tap("LabDetailPhrase[1].Buy");
        Confirm("buy_phrase_confirm");
        Assert.Equal(new[] { "ph_hi" }, Car.Phrases);
        Assert.Equal(1990, account.Silver);
        Assert.DoesNotContain(Screen, l => l.EndsWith("/Buy/Price: 10"));

        Tap("Hangar.SaveCar");
        Assert.Equal("[\"ph_easy\"]", Car.Settings["phrases"]["pilot"].ToJson());
    }

    [Fact]
    public void J18_AVoiceLineBoughtAsThePanelRedrawsHidesTheLoading()
    {
        Enter();
        SelectPart(3, 5);
        Tap("Hangar.InfoSelectedDetail");
        // A second pilot is bought; its reply redraws the panel while the voice line's confirm is open.
        Tap("LabDetailsPanel.Buy");
        Tap("ConfirmPanel.Ok", 0);
        Tap("LabDetailPhrase[1].Buy");
        Confirm("buy_phrase_confirm");
        // Two pilots owned ("2-1") and ph_hi bought show that both purchases landed; the redraw
        // must not leave the Loading overlay up.
        Assert.Equal("2-1", Car.Details["pilot"]);
        Assert.Equal(new[] { "ph_hi" }, Car.Phrases);
        Assert.DoesNotContain("[Loading]", Screen);
    }

    [Fact]
    public void J19_ChangeTheCarFlag()
    {
        Enter();
        Lab(0, 3);
        Tap("LabItem.ShowInfo");
        // Buying with no flag chosen opens no confirm. Choosing item 2 (de) and buying costs 10
        // gold (50 to 40), records the flag in Hangar.currentCarPurchases and closes the changer.
        Tap("ShopInfoPanel.ChangeFlag");
        Assert.Contains("Gui/FlagChanger/price: 10", Screen);
        Tap("FlagChanger.Buy");
        Assert.False(Shows("[ConfirmPanel]"));

        Tap("FlagChangerItem[2].Selected 1");
        Tap("FlagChanger.Buy");
        Confirm("flag_change_confirm");
        Assert.Equal("de", Car.Flag);
        Assert.Equal(40, account.Gold);
        Assert.Equal("de", Hangar.currentCarPurchases["flag"].ToString());
        Assert.DoesNotContain("[FlagChanger]", Screen);
    }

    [Fact]
    public void J20_BuyAnotherCar()
    {
        // 35 gold buys three cars at 10 each and leaves 5, too little for another.
        Enter((a, car) => { a.Gold = 35; a.Silver = 5000; });
        Tap("open Profile");
        for (int i = 1; i <= 3; i++)
        {
            Tap("ProfileCar[" + i + "].Buy");
            Confirm("buy_car_confirm");
        }
        Assert.Equal(4, account.Cars.Count);
        Assert.Equal(5, account.Gold);
        Assert.Equal(4, Screen.Count(l => l.StartsWith("Gui/Profile/container/profileCarPrefab(Clone)/title")));
        // Each owned car must be both a listed title and a live ProfileCar object.
        Assert.Equal(4, Object.FindObjectsOfType<ProfileCar>().Length);

        Tap("Profile.CarsScrollRight");
        // After scrolling, this buy is refused as no_currency; the panel shows a gold amount of 5
        // and no silver row.
        Tap("ProfileCar[3].Buy");
        Assert.True(Says("no_currency"));
        Assert.Contains("Gui/ConfirmPanel/Gold/Amount: 5", Screen);
        Assert.False(Shows("ConfirmPanel/Silver"));
    }
}
