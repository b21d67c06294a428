/*
 * Plays the War scene offline and, for two tests, against a second player named Alice who is
 * driven through Remote taps. It checks the start countdown, building the other car, bot matches
 * and bot trials with their rewards, driving and aiming, part and acid damage, quick-chat phrases,
 * win and loss results, and the Admin scene. Me and Enemy read vehicles 0 and 1 of the current
 * MatchController, so they are valid only once a War match exists. Fight waits for InProgress, and
 * Shoot then hands the bolt straight to a part's collider, so a hit never depends on aim.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Scene "War" offline: bot matches, bot trials, the car test, phrases, the result; the admin test scene.</summary>
public class WarTests : Play
{
    /// <summary>
    /// These are read anew on every use, so after a scene reload they follow the new controller.
    /// </summary>
    static MatchController Match => MatchController.self;
    static PlayerVehicle Me => Match.vehicles[0];
    static PlayerVehicle Enemy => Match.vehicles[1];

    /// <summary>Runs until the countdown is over and the cars may fight.</summary>
    static void Fight() => Assert.True(WaitFor(() => Scene == "War" && Match && Match.state == MatchState.InProgress, 15));

    /// <summary>Our weapon fires and the new bolt touches the part, as Unity reports a trigger contact; then the game runs for the given seconds (by default until it reloads).</summary>
    void Shoot(Additional part, float seconds = 2.1f)
    {
        // Fires with no extra wait, takes the last Projectile that FindObjectsOfType returns, and
        // reports its contact with the part's 2D collider.
        Tap("WeaponControl.Action", 0);
        Host.SendTrigger(Object.FindObjectsOfType<Projectile>().Last().gameObject, part.GetComponent<Collider2D>());
        Host.RunSeconds(seconds);
    }

    /// <summary>Online: we open a random match and Alice, with this car (by default the starting one), joins it; both cars are sent.</summary>
    void HostAMatchAgainstAlice(string car = null)
    {
        // Alice exists on the server before we enter the lobby. A car JSON replaces the data of
        // her only car, and Single throws if she has more than one.
        var alice = Server.NewAccount("email");
        alice.Name = "Alice";
        if (car != null) alice.Cars.Values.Single().Data = LitJson.JsonMapper.ToObject(car);
        EnterMain();
        Assert.True(WaitFor(() => PhotonNetwork.insideLobby));
        // We open the random match and Alice joins it by name. Her car is sent once the scene is
        // War.
        Tap("BattlesList.RandomMatch");
        Tap("Remote.RandomMatch Alice", 0);
        Assert.True(WaitFor(() => Scene == "War"));
        Tap("Remote.SendCar", 3);
    }

    [Fact]
    public void J35_AReadyEchoedDuringTheCountdownDoesNotStartItAgain()
    {
        HostAMatchAgainstAlice();
        // Alice's Ready arrives twice, half a second apart, while the countdown already runs.
        Tap("Remote.Ready", 0.5f);
        Tap("Remote.Ready", 0);
        var shown = new System.Collections.Generic.List<string>();
        float start = 0;
        // A timer text is recorded only when it differs from the last one recorded. Start keeps
        // the time of the first 6 and stays 0 until then.
        Assert.True(WaitFor(() =>
        {
            string text = Screen.FirstOrDefault(l => l.StartsWith("Gui/StartTimer/Text: "))?.Split(": ")[1];
            if (text != null && text != shown.LastOrDefault()) shown.Add(text);
            if (text == "6" && start == 0) start = Time.timeSinceLevelLoad;
            return Match.state == MatchState.InProgress;
        }, 10));
        // A restarted countdown would record a second 6 after a later number and break this
        // sequence.
        Assert.Equal(new[] { "6", "5", "4", "3", "2", "1", "Fight!" }, shown);
        // From the first 6 to InProgress takes 6 seconds, after rounding.
        Assert.Equal(6, Mathf.Round(Time.timeSinceLevelLoad - start));
    }

    [Theory]
    [InlineData("{\"b\":\"tank\",\"h\":{\"1\":\"pilot\"}}", 0)]
    [InlineData("{\"b\":\"buggy\",\"h\":[]}", 1)]
    public void J35_TheOtherCarIsBuiltWithABodyThisClientLacksOrNoParts(string car, int level)
    {
        // One case gives Alice a tank with only a pilot and the other a buggy with an empty part
        // list. Her health label then shows level 0 and level 1 respectively.
        HostAMatchAgainstAlice(car);
        Tap("Remote.Ready", 0);
        Fight();
        Assert.Contains("Gui/Health1/Name: Alice " + level + " lvl", Screen);
    }

    [Fact]
    public void J26_FightABotOrTestTheCar()
    {
        var a = EnterMain();
        Tap("open BotsWindow");
        Tap("BotsWindow.Open");
        // Hard shows 150. Selecting index 1 starts a Normal match and sets the account state to
        // bot.
        Assert.Contains("Gui/BotsWindow/hard: 150", Screen);
        Tap("BotsWindow.Select 1", 0);
        Fight();
        Assert.Equal("bot", a.State);
        Assert.Equal(AIController.Difficulty.Normal, MatchController.difficulty);
        Assert.NotNull(Enemy.GetComponent<AIController>());
        // The enemy is an AI-driven buggy named Bot at level 7, and it fires within 3 seconds.
        Assert.Equal("buggy", Enemy.data["b"].ToString());
        Assert.Contains("Gui/Health1/Name: Bot 7 lvl", Screen);
        Assert.True(WaitFor(() => Object.FindObjectsOfType<Projectile>().Any(), 3));

        Tap("open SettingsMenu");
        // Giving up returns to Main.
        Tap("SettingsMenu.GiveUp", 0);
        Assert.True(WaitFor(() => Scene == "Main"));
        // The car test then brings a Dummy with no AIController whose data, compared as JSON, is
        // our own car.
        Tap("MainMenu.TestCar 0", 0);
        Fight();
        Assert.Contains("Gui/Health1/Name: Dummy 7 lvl", Screen);
        Assert.Null(Enemy.GetComponent<AIController>());
        Assert.Equal(Me.data.ToJson(), Enemy.data.ToJson());
    }

    [Fact]
    public void J26_J27_BotMatchesWantAFinishedCarAndTrialsTheirChaptersRating()
    {
        EnterMain();
        Tap("open BotsWindow");
        Tap("open BotTrialsPanel", 2);
        Tap("BotTrialsPanel.ChangeChapter 1");
        // Chapter 1 asks for a car rating of 9, so the level is refused first.
        Tap("BotTrialsLevel.Click");
        Assert.Contains("Gui/ConfirmPanel/text: This chapter needs a car of rating 9", Screen);
        Tap("ConfirmPanel.Ok");
        Tap("touch Driver");
        // Removing the driver leaves the car unfinished. Each way into a match then shows the same
        // refusal, and the scene stays Main.
        Tap("Hangar.RemoveActiveDetail");
        foreach (var tap in new[] { "BotsWindow.Open", "BotsWindow.Select 0", "MainMenu.BotMatch 0", "MainMenu.TestCar 0", "BotTrialsLevel.Click" })
        {
            Tap(tap);
            Assert.Contains("Gui/ConfirmPanel/text: The car is not finished.", Screen);
            Tap("ConfirmPanel.Ok");
        }
        Assert.Equal("Main", Scene);
    }

    [Fact]
    public void J27_J35_J38_BotTrialWonOnTimeEarnsStars()
    {
        var a = EnterMain();
        Tap("open BotTrialsPanel", 2);
        Assert.Contains("Gui/BotTrialsPanel/Container/BotTrialsLevel(Clone)/Bounty: 30", Screen);
        // The first level's bounty is 30. Clicking it loads War but holds the match in
        // Initialization until the dialog is continued twice.
        Tap("BotTrialsLevel.Click", 3);
        Assert.Contains("Gui/BotTrialsDialog/Title: First trial", Screen);
        Assert.Equal(MatchState.Initialization, Match.state);
        Tap("BotTrialsDialog.Continue", 0);
        Assert.Contains("Gui/BotTrialsDialog/Speech: Show me what your car can do.", Screen);
        Tap("BotTrialsDialog.Continue", 0);
        Fight();
        // The enemy is built from the first car in chapter 0 of BotTrialsPanel.data.
        Assert.Equal(BotTrialsPanel.data[0]["list"][0]["car"].ToJson(), Enemy.data.ToJson());

        // Nothing is fired here. The test waits up to 125 seconds for the enemy to die, then for
        // the bot's closing line.
        Assert.True(WaitFor(() => !Enemy.isAlive, 125));
        Assert.True(WaitFor("Not bad for a beginner!", 5));
        Tap("BotTrialsDialog.Continue");
        Assert.Contains("Gui/WinMessage/Prize: 30", Screen);
        Assert.Equal(3, Screen.Count(l => l.StartsWith("Gui/WinMessage/Stars/Star")));
        // Trials keeps one list per chapter, holding stars per level, so [[3]] is three stars for
        // chapter 0, level 0. Silver goes from 2000 to 2030.
        Assert.Equal("[[3]]", a.Trials.ToJson());
        Assert.Equal(2030, a.Silver);

        Tap("MatchController.LeaveMatch", 0);
        Assert.True(WaitFor(() => Scene == "Main"));
        Tap("open BotTrialsPanel", 2);
        // After reloading Main, three stars show on the tiles and a bounty of 60 is listed.
        Assert.Equal(3, Screen.Count(l => l.Contains("BotTrialsLevel(Clone)/Star")));
        Assert.Contains("Gui/BotTrialsPanel/Container/BotTrialsLevel(Clone)/Bounty: 60", Screen);
    }

    [Fact]
    public void J27_ChangingChapterWhileTilesAppearShowsThatChapterOnly()
    {
        EnterMain();
        Tap("open BotTrialsPanel", 0);
        // Tiles appear over time. The chapter changes once the first tile is in.
        Assert.True(WaitFor("BotTrialsLevel(Clone)/Num: 1", 2));
        Tap("BotTrialsPanel.ChangeChapter 1");
        // Only chapter 1's tiles, numbered 1 and 2, may remain, with none left from chapter 0.
        Assert.Equal(new[] { "1", "2" }, Screen.Where(l => l.Contains("BotTrialsLevel(Clone)/Num: ")).Select(l => l.Split(": ")[1]));
    }

    [Fact]
    public void J27_AWinInALaterChapterKeepsTheTrialsReadable()
    {
        var a = Server.NewAccount("email");
        var car = a.Cars.Values.Single();
        // An axe goes into slot 5 and the rating is set to 9, which meets chapter 1's requirement,
        // before entering.
        car.Data["h"]["5"] = "axe";
        car.Details["axe"] = "1-1";
        car.Rating = 9;
        EnterMain(a: a);
        Tap("open BotTrialsPanel", 2);
        Tap("BotTrialsPanel.ChangeChapter 1");
        Tap("BotTrialsLevel.Click", 0);
        // Waits up to 130 seconds for the chapter 1 enemy to die, then one more second before the
        // saved result is read.
        Assert.True(WaitFor(() => Scene == "War" && Match && !Enemy.isAlive, 130));
        Host.RunSeconds(1);
        // Chapter 0 stays an empty list while chapter 1 gets three stars for its first level.
        Assert.Equal("[[],[3]]", a.Trials.ToJson());
        Tap("MatchController.LeaveMatch", 0);
        Assert.True(WaitFor(() => Scene == "Main"));
        Tap("open BotTrialsPanel", 2);
        Tap("BotTrialsPanel.ChangeChapter 1");
        // The three stars still show for chapter 1 with an empty chapter before it.
        Assert.Equal(3, Screen.Count(l => l.Contains("BotTrialsLevel(Clone)/Star")));
    }

    [Fact]
    public void J35_J36_DriveAimFireAndKnockOffAPart()
    {
        EnterMain();
        Tap("MainMenu.TestCar 0", 0);
        // The car test counts down from 3 to Fight! within the given waits.
        Assert.True(WaitFor("Gui/StartTimer/Text: 3", 2));
        Assert.True(WaitFor("Gui/StartTimer/Text: Fight!", 5));
        Assert.Equal(MatchState.InProgress, Match.state);

        // Input -1 turns every wheel's motor on at negative speed. Stopping sets each motor speed
        // to 0.
        Tap("MatchController.ProccesMoveInput -1");
        Assert.All(Me.wheels, w => Assert.True(w.useMotor && w.motor.motorSpeed < 0));
        Tap("MatchController.StopMoveInput -1");
        Assert.All(Me.wheels, w => Assert.Equal(0, w.motor.motorSpeed));

        var gun = (Ranged)Me.FindPart("4");
        // Touching our Ranged part in slot 4 makes it HandAim's part. Dragging to one world unit
        // left of it raises its slider above 0.
        Tap("touch Ranged");
        Assert.Same(gun, HandAim.self.additional);
        HandAim.self.OnDraged(new UnityEngine.EventSystems.PointerEventData(null) { position = Camera.main.WorldToScreenPoint(gun.transform.position + Vector3.left) });
        Assert.True(gun.GetSliderValue() > 0);

        var target = (Ranged)Enemy.FindPart("4");
        Tap("WeaponControl.Action", 0.1f);
        // The first contact shows a damage number. The loop then waits the reload time and hits
        // again until the enemy's slot 4 gun dies.
        Tap("Contact.Hit Projectile Ranged[1]", 0);
        Assert.True(WaitFor(() => Screen.Any(l => l.StartsWith("Gui/FlyDamage(Clone): ")), 1));
        while (target.isAlive)
        {
            Host.RunSeconds(2.1f);
            Tap("WeaponControl.Action", 0.1f);
            Tap("Contact.Hit Projectile Ranged[1]", 0.1f);
        }
        // The dead part is detached from the car. The car lives on with its body at full health,
        // and the part is inactive within 5 seconds.
        Assert.Null(target.transform.parent);
        Assert.True(Enemy.isAlive);
        Assert.Equal(Enemy.body.modedAttributes[VehicleAttribute.Health], Enemy.body.currentAttributes[VehicleAttribute.Health]);
        Host.RunSeconds(5);
        Assert.False(target.gameObject.activeSelf);
    }

    [Fact]
    public void J36_EveryPartHasAHealthBarThatFollowsItsDamage()
    {
        EnterMain();
        Tap("open BotsWindow");
        Tap("BotsWindow.Open");
        Tap("BotsWindow.Select 0", 0);
        Fight();
        var bars = Object.FindObjectsOfType<MiniHealthBar>();
        // There is one bar per part of both cars. Ours hang under miniBarsMaster and the enemy's
        // under miniBarsClient.
        Assert.Equal(Me.partsCount + Enemy.partsCount, bars.Select(b => b.additional).Distinct().Count());
        Assert.All(bars, b => Assert.Same(b.additional.vehicle == Me ? Match.miniBarsMaster : Match.miniBarsClient, b.transform.parent));
        var target = (Ranged)Enemy.FindPart("4");
        var bar = bars.Single(b => b.additional == target).progressBar;
        Me.FindPart("4").currentAttributes[VehicleAttribute.MissChance] = 0; // a missed bolt shows no damage
        Shoot(target, 0.5f);
        // The shown number is the rounded amount lost, Max minus Value. For example, a bar at 20
        // of 30 shows 10.
        Assert.Contains("Gui/FlyDamage(Clone): " + Mathf.Round(bar.Max - bar.Value), Screen);
        while (target.isAlive)
            Shoot(target);
        // Once the part dies its bar is hidden.
        Assert.False(bar.gameObject.activeSelf);
    }

    [Fact]
    public void J36_ADriverThatRaisesTheBodysHealthGivesAFullBar()
    {
        EnterMain();
        // Balance is edited before the test car loads, so the buggy takes the pilot's 50 percent
        // Health bonus.
        Laboratory.balance["buggy"]["bonusFlags"] = (int)BonusType.Body;
        Laboratory.balance["pilot"]["bonuses"] = LitJson.JsonMapper.ToObject("[{\"flags\":2,\"attribute\":\"Health\",\"isPercent\":true,\"removeOnDeath\":true,\"value\":50}]");
        Tap("MainMenu.TestCar 0", 0);
        Fight();
        var bar = Object.FindObjectsOfType<UIHealth>().Single(h => h.vehicle == Me).progress;
        // The bar reads 150 of 150: the raised maximum is filled, and health is not left at the
        // old value.
        Assert.Equal((150f, 150f), (bar.Max, bar.Value));
    }

    [Fact]
    public void J36_AcidSprayEatsAPartForAWhile()
    {
        var a = Server.NewAccount("email");
        var car = a.Cars.Values.Single();
        // Our car becomes a truck with slot 4 set to 0 and an acid gun in slot 6. Both details are
        // recorded as 1-1.
        car.Data["b"] = "truck";
        car.Data["h"]["4"] = "0";
        car.Data["h"]["6"] = "acid";
        car.Details["truck"] = car.Details["acid"] = "1-1";
        EnterMain(a: a);
        Tap("MainMenu.BotMatch 0", 0);
        Fight();
        var gun = (AcidGun)Me.FindPart("6");
        var health = Enemy.body.currentAttributes;
        float full = health[VehicleAttribute.Health];
        Tap("WeaponControl.Action", 0);
        // The spray's damage collider is put on the enemy body. After 1.5 seconds two hits of 3
        // have landed, 6 in all, each shown in the acid colour.
        Host.SendTrigger(gun.damageCollider.gameObject, Enemy.body.GetComponent<Collider2D>());
        Host.RunSeconds(1.5f);
        Assert.Equal(full - 6, health[VehicleAttribute.Health]);
        Assert.Equal(2, Screen.Count(l => l.StartsWith("Gui/FlyDamage(Clone): 3")));
        Assert.All(Object.FindObjectsOfType<FlyDamage>(), f => Assert.Equal(f.acidColor, f.text.color));
        // Four seconds later the collider is off and the total is 9, or three hits. No damage
        // numbers remain.
        Host.RunSeconds(4);
        Assert.False(gun.damageCollider.gameObject.activeSelf);
        Assert.Equal(full - 9, health[VehicleAttribute.Health]);
        Assert.DoesNotContain(Screen, l => l.StartsWith("Gui/FlyDamage(Clone)"));
    }

    [Fact]
    public void J37_QuickChatPhrases()
    {
        EnterMain();
        Tap("MainMenu.TestCar 0");
        Fight();
        Tap("PhrasesMenu.Toggle");
        // Five phrases are listed in this order.
        Assert.Equal(new[] { "Greeting", "Complacency", "Laugh", "Surprise", "Threat" },
            Screen.Where(l => l.StartsWith("Gui/PhrasesMenu/")).Select(l => l.Split(": ")[1]));
        // The first one says Hello! above vehicle 0 and closes the menu.
        Tap("PhraseButton.Click");
        Assert.Contains(Screen, l => l.StartsWith("Vehicle0/") && l.EndsWith("DriverSpeach(Clone)/Text: Hello!"));
        Assert.DoesNotContain(Screen, l => l.StartsWith("Gui/PhrasesMenu/"));
        Tap("PhrasesMenu.Toggle");
        // The phrase at index 4 is gone three seconds after it is said, and saying it again shows
        // it anew.
        Tap("PhraseButton[4].Click", 3);
        Assert.DoesNotContain(Screen, l => l.Contains("Run while you can!"));
        Tap("PhrasesMenu.Toggle");
        Tap("PhraseButton[4].Click");
        Assert.Contains(Screen, l => l.EndsWith("DriverSpeach(Clone)/Text: Run while you can!"));
    }

    [Fact]
    public void J38_ABeatenBotPaysByDifficultyAndTheMenuShowsTheBonus()
    {
        var a = EnterMain();
        Tap("open BotsWindow");
        // Difficulty 2; our body shots continue until the bot dies.
        Tap("BotsWindow.Select 2", 0);
        Fight();
        while (Enemy.isAlive)
            Shoot(Enemy.body);
        // The second health bar empties. The win pays 150, from 2000 to 2150, and the car counts
        // one bot win.
        Assert.Equal(0, Object.FindObjectsOfType<UIHealth>()[1].progress.Value);
        Assert.Contains("[WinMessage]", Screen);
        Assert.Contains("Gui/WinMessage/Prize: 150", Screen);
        Assert.Equal(2150, a.Silver);
        Assert.Equal(1, a.Cars.Values.Single().BotWins);
        Assert.True(WaitFor(() => Scene == "Main", 5));
        // Back in Main the random bonus shows 150.
        Assert.True(WaitFor("Gui/MainMenu/RandomBonus/Amount: 150", 2));
    }

    [Fact]
    public void J38_ALostBotMatchOrACarTestReportsNothing()
    {
        var a = EnterMain();
        Tap("MainMenu.BotMatch 0", 0);
        Fight();
        Assert.True(WaitFor(() =>
        {
            // Each pass hands the last bolt found to our body until our health drops below its
            // maximum. Then the test waits up to 125 seconds for our death.
            if (Object.FindObjectsOfType<Projectile>().LastOrDefault() is Projectile bolt)
                Host.SendTrigger(bolt.gameObject, Me.body.GetComponent<Collider2D>());
            return Me.body.currentAttributes[VehicleAttribute.Health] < Me.body.modedAttributes[VehicleAttribute.Health];
        }, 20));
        Assert.True(WaitFor(() => !Me.isAlive, 125));
        Assert.Contains("[LooseMessage]", Screen);
        Assert.True(WaitFor(() => Scene == "Main", 5));

        Tap("MainMenu.TestCar 0", 0);
        Fight();
        while (Enemy.isAlive)
            Shoot(Enemy.body);
        // A won car test pays 0 and adds no bot win, so silver stays 2000.
        Assert.Contains("Gui/WinMessage/Prize: 0", Screen);
        Assert.True(WaitFor(() => Scene == "Main", 5));
        Assert.Equal(2000, a.Silver);
        Assert.Equal(0, a.Cars.Values.Single().BotWins);
    }

    [Fact]
    public void J39_TestABuildInTheAdminScene()
    {
        // Boots the app and loads Admin directly, with no menu or account.
        App.Boot();
        Tap("UnityEngine.SceneManagement.SceneManager.LoadScene Admin");
        var car = AdminController.self.vehicle;
        // Its car has 7 parts, and input 1 runs every motor at 300.
        Assert.Equal(7, car.partsCount);
        Tap("AdminController.ProccesMoveInput 1");
        Assert.All(car.wheels, w => Assert.Equal(300, w.motor.motorSpeed));
        Tap("WeaponControl.Action", 0);
        // One fire makes exactly one projectile, and Serialize writes the build's JSON to the log.
        Assert.Single(Object.FindObjectsOfType<Projectile>());
        Tap("AdminVehicle.Serialize");
        Assert.Contains("{\"b\":\"buggy\",\"h\":{\"1\":\"pilot\",\"2\":\"spring\",\"2-1\":\"wheel\",\"3\":\"spring\",\"3-1\":\"wheel\",\"4\":\"crossbow\"}}", Log);
    }
}
