/*
 * Drives the main menu through taps and reads of the rendered Screen lines. It covers reading
 * news, the daily notification for Russian players, buying gold through the billing host, earning
 * gold from an ad, settings kept in PlayerPrefs, and tutorial progress. Each test starts with
 * EnterMain, which returns the account whose Gold and Lang are checked. NativePluginsHost records
 * scheduled notifications and transactions, decides whether the next purchase is paid, and can
 * report billing as unavailable.
 */
using System;
using System.Linq;
using UnityEngine;
using VoxelBusters.NativePlugins;
using Xunit;

/// <summary>News, the store and ads, settings, the tutorial, and the notifications scheduled at login.</summary>
public class ShopTests : Play
{
    /// <summary>A Google Play purchase receipt, as the store hands it over once paid.</summary>
    static string Receipt(string product, string token) =>
        "{\"orderId\":\"GPA." + token + "\",\"packageName\":\"com.example.game\",\"productId\":\"com.example.game." + product
        + "\",\"purchaseState\":0,\"purchaseToken\":\"" + token + "\"}";

    /// <summary>
    /// Opening one item clears the unread counter, which showed 2 on entry.
    /// </summary>
    [Fact]
    public void J10_ReadNews()
    {
        EnterMain();
        Assert.Contains("[NewsButton]", Screen);
        Assert.Contains("Gui/NewsPanel/title: Welcome!", Screen);
        Assert.Contains("Gui/NewsPanel/newNewsCount: 2", Screen);
        // Index 1 is the second entry, so its title and text replace the first item's.
        Tap("NewsPanelObject[1].OnPointerClick");
        Assert.Contains("Gui/NewsPanel/title: Bot trials", Screen);
        Assert.Contains("Gui/NewsPanel/text: Beat the trial bots to earn stars and coins.", Screen);
        Assert.False(Shows("newNewsCount"));
        // After one item is opened, both ids are stored in read_news, each followed by a comma.
        Assert.Equal("1,2,", PlayerPrefs.GetString("read_news"));
        // Local notifications are for Russian players only.
        Assert.Empty(NativePluginsHost.ScheduledNotifications);
    }

    [Fact]
    public void J7_J10_InRussianTheDailyNotificationIsScheduledAndNewsWithoutRussianTitlesHide()
    {
        // With the ru language exactly one notification is scheduled, and Assert.Single fails on
        // any other count.
        EnterMain(lang: "ru");
        var n = Assert.Single(NativePluginsHost.ScheduledNotifications.Values);
        Assert.Equal("Машина ждёт", n.AndroidProperties.ContentTitle);
        Assert.Equal("Возвращайся и выиграй бой!", n.AlertBody);
        Assert.Equal(eNotificationRepeatInterval.DAY, n.RepeatInterval);
        // The fire time is 18:00 and repeats daily, within a day of now. At 20:00 it is tomorrow's
        // 18:00, 22 hours ahead; at 10:00 it is today's, 8 hours ahead.
        Assert.InRange(n.FireDate - DateTime.Now, TimeSpan.Zero, TimeSpan.FromDays(1));
        Assert.Equal(new TimeSpan(18, 0, 0), n.FireDate.TimeOfDay);
        // Here no news item carries a Russian title, so the button is hidden and the panel shows
        // its empty text.
        Assert.DoesNotContain("[NewsButton]", Screen);
        Assert.Contains("Gui/NewsPanel/NoNews: Новостей пока нет.", Screen);
    }

    [Fact]
    public void J32_BuyGoldInTheStore()
    {
        var a = EnterMain();
        Tap("open Purchaser");
        Assert.Contains("Gui/Purchaser/productsGrid/productPrefab(Clone)/count: 100", Screen);
        Assert.Contains("Gui/Purchaser/crystalGrid/productPrefab(Clone)/count: 10", Screen);
        // No paid purchase is queued yet, so this Buy fails and the starting 50 gold stays.
        Tap("ProductPanel.Buy");
        Assert.True(WaitFor("Gui/ConfirmPanel/text: The purchase failed."));
        Assert.Equal(50, a.Gold);
        // Paid, then the same receipt again: a receipt pays once, and the store is told.
        foreach (var (text, state) in new[] { ("Thank you for your purchase!", eBillingTransactionVerificationState.SUCCESS),
            ("The purchase failed.", eBillingTransactionVerificationState.FAILED) })
        {
            // Ok closes the last dialog. Both passes queue the receipt with token t1: the first
            // adds 100, from 50 to 150, and the second leaves 150.
            Tap("ConfirmPanel.Ok");
            NativePluginsHost.PayNextPurchase(Receipt("gold100", "t1"));
            Tap("ProductPanel.Buy");
            Assert.True(WaitFor("Gui/ConfirmPanel/text: " + text));
            Assert.Equal(150, a.Gold);
            Assert.Equal(state, NativePluginsHost.Transactions.Last().VerificationState);
        }
        // The account change must also reach the main menu's gold label.
        Assert.True(WaitFor("Gui/MainMenu/gold: 150"));
    }

    [Fact]
    public void StoreChecks_UnknownProduct_NoBillingService()
    {
        EnterMain();
        Tap("open Purchaser");
        // An id outside the catalogue is refused before billing is asked.
        Tap("Purchaser.BuyProduct com.example.game.gold5");
        Assert.True(WaitFor("Gui/ConfirmPanel/text: Product not found."));
        // With billing off, the ordinary Buy button reports the store as not ready, and no
        // transaction is recorded on either path.
        NativePluginsHost.BillingUnavailable = true;
        Tap("ProductPanel.Buy");
        Assert.True(WaitFor("Gui/ConfirmPanel/text: The store is not ready."));
        Assert.Empty(NativePluginsHost.Transactions);
    }

    [Fact]
    public void J32_WatchAnAdForGold()
    {
        var a = EnterMain();
        Tap("open Purchaser");
        // The free ad offer can take up to 15 seconds to appear.
        Assert.True(WaitFor("Gui/Purchaser/AdCoin: Free", 15));
        // Watching it adds 1 gold to the starting 50 and hides the offer.
        Tap("Purchaser.ShowAdForGold", 2);
        Assert.False(Shows("AdCoin"));
        Assert.Equal(51, a.Gold);
        Assert.True(WaitFor("Gui/MainMenu/gold: 51"));
    }

    [Fact]
    public void AnAdWhileWaitingForABattleCancelsTheRequestFirst()
    {
        var a = EnterMain();
        // A random match request opens a room before the ad is asked for.
        Tap("BattlesList.RandomMatch", 2);
        Assert.NotNull(PhotonNetwork.room);
        Tap("open Purchaser");
        Tap("Purchaser.ShowAdForGold");
        Assert.Contains("Gui/ConfirmPanel/text: Watching an ad cancels your battle request. Continue?", Screen);
        // Confirming leaves the room first, and the ad still pays its 1 gold.
        Tap("ConfirmPanel.Ok", 5);
        Assert.Null(PhotonNetwork.room);
        Assert.Equal(51, a.Gold);
    }

    [Fact]
    public void J33_Settings()
    {
        var a = EnterMain();
        Tap("open Purchaser");
        // The ad label is awaited first so that it can later show the change of language.
        Assert.True(WaitFor("Gui/Purchaser/AdCoin: Free", 15));
        Tap("open SettingsMenu");
        // Turning sounds and music off clears both SoundManager flags and stores 0 under each key.
        // Their sum being 0 checks both keys.
        Tap("SettingsMenu.SetSounds 0");
        Tap("SettingsMenu.SetMusic 0");
        Assert.False(SoundManager.self.isSounds || SoundManager.self.isMusic);
        Assert.Equal(0, PlayerPrefs.GetInt("sounds") + PlayerPrefs.GetInt("music"));
        // One step of NextLang here goes to ru, saved both in PlayerPrefs and on the account. The
        // label already on screen is retranslated.
        Tap("SettingsMenu.NextLang");
        Assert.Equal("ru", PlayerPrefs.GetString("lang"));
        Assert.Equal("ru", a.Lang);
        Assert.Contains("Gui/Purchaser/AdCoin: Бесплатно", Screen);
        // FX is on before the car test, so the first parallax effect object is active in War.
        // Turning FX off there deactivates that same object at once and stores 0.
        Tap("SettingsMenu.SetFX 1");
        Tap("MainMenu.TestCar 0", 3);
        Assert.Equal("War", Scene);
        var snow = UnityEngine.Object.FindObjectOfType<ParallaxRepeater>().fx[0];
        Assert.True(snow.activeSelf);
        Tap("open SettingsMenu");
        Tap("SettingsMenu.SetFX 0");
        Assert.False(snow.activeSelf);
        Assert.Equal(0, PlayerPrefs.GetInt("fx"));
    }

    [Fact]
    public void J34_Tutorial()
    {
        EnterMain();
        // The first step also activates its first highlighted object.
        Assert.Contains("Gui/TutorialPanel/Character/Message: Welcome to the garage! Here you build your car.", Screen);
        Assert.True(UnityEngine.Object.FindObjectOfType<TutorialPanel>().tutorObjects[0].objects[0].activeSelf);
        // Two OKs move to the weapons step, which switches HangarDetails to tab 1 and saves
        // last_tutor as 1.
        Tap("TutorialPanel.OK");
        Tap("TutorialPanel.OK");
        Assert.Contains("Gui/TutorialPanel/Character/Message: These are your weapons. Fit them to the weapon slots.", Screen);
        Assert.Equal(1, HangarDetails.self.activeTab);
        Assert.Equal(1, PlayerPrefs.GetInt("last_tutor"));
        Tap("TutorialPanel.OK");
        Tap("TutorialPanel.OK");
        Assert.Contains("Gui/TutorialPanel/Character/Message: Try your car in a test battle.", Screen);
        // One more OK ends the garage steps with last_tutor at 3.
        Tap("TutorialPanel.OK");
        Assert.False(Shows("Gui/TutorialPanel/Character/Message"));
        Assert.Equal(3, PlayerPrefs.GetInt("last_tutor"));
        // Replaying an old tutorial does not move the progress back.
        Tap("TutorialPanel.ShowList");
        // Starting step 0 again shows its message while the saved 3 stays.
        Tap("TutorialPanel.StartTutor 0");
        Assert.Contains("Gui/TutorialPanel/Character/Message: Welcome to the garage! Here you build your car.", Screen);
        Assert.Equal(3, PlayerPrefs.GetInt("last_tutor"));
        // The rest of the battle tutorial, once, in a car test.
        Tap("MainMenu.TestCar 0", 3);
        Assert.Contains("Gui/TutorialPanel/Character/Message: Drive with the slider or the arrow keys.", Screen);
        Tap("TutorialPanel.OK");
        Tap("TutorialPanel.OK");
        Assert.False(Shows("Gui/TutorialPanel/Character/Message"));
        Assert.Equal(1, PlayerPrefs.GetInt("tutor_battle"));
    }
}
