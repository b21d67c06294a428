/*
 * Builds the War scene, a two-car match driven by MatchController, and the Admin scene, a single
 * car assembled from Resources prefabs. War adds a CameraController to the camera Common has just
 * made, so Common must run first. MatchController and each car carry a PhotonView, and the match's
 * controls, timers, and win and loss panels are wired by hand onto the same canvas.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>Scene "War" (a match: two cars, controls, result panels) and the "Admin" test scene.</summary>
public static partial class Scenes
{
    static void War()
    {
        var gui = Common();
        Camera.main.gameObject.AddComponent<CameraController>();
        Environment();
        var match = new GameObject("MatchController", typeof(PhotonView), typeof(MatchController)).GetComponent<MatchController>();
        match.maxMatchDuration = 120;
        match.leaveMatchTime = 3;
        match.vehicles = new PlayerVehicle[2];
        for (int i = 0; i < 2; i++)
        {
            var v = match.vehicles[i] = new GameObject("Vehicle" + i, typeof(Rigidbody2D), typeof(PhotonView), typeof(PlayerVehicle)).GetComponent<PlayerVehicle>();
            // Vehicle0 starts at x = -6 and Vehicle1 at x = 6. Each gets its own health widget,
            // Health0 or Health1, which points back at it.
            v.transform.position = new Vector3(i == 0 ? -6 : 6, 0, 0);
            v.maxMotorTorque = 1000;
            var health = Ui<UIHealth>(gui, "Health" + i);
            health.vehicle = v;
            health.playerName = Ui<Text>(health, "Name");
            health.progress = Ui<ProgressBar>(health, "Bar");
        }
        match.miniBarPrefab = Resources.Load<MiniHealthBar>("Prefabs/MiniHealthBar");
        match.miniBarsMaster = (RectTransform)Ui(gui, "MiniBarsMaster").transform;
        match.miniBarsClient = (RectTransform)Ui(gui, "MiniBarsClient").transform;
        match.timer = Ui<Text>(gui, "Timer");
        match.weaponsGrid = Ui(gui, "Weapons").transform;
        match.mechsGrid = Ui(gui, "Mechs").transform;
        match.jumpButton = Ui<JumpButton>(gui, "JumpButton", false);
        match.accelerateButton = Ui<AccelerateButton>(gui, "AccelerateButton", false);
        match.carMoveSlider = Ui<Slider>(gui, "CarMoveSlider");
        // With Unity's default maxValue of 1, the slider spans -1 to 1, centred on 0.
        // ProccesMoveInput receives each change, and the stick moves this same slider.
        match.carMoveSlider.minValue = -1;
        match.carMoveSlider.onValueChanged.AddListener(match.ProccesMoveInput);
        Ui<carControllerStick>(gui, "CarControllerStick").slider = match.carMoveSlider;
        match.startTimerPanel = Ui(gui, "StartTimer", false);
        match.startTimerText = Label(match.startTimerPanel, "Text", "");
        // Label returns the Localization, so its text field is pointed at the Text on the same
        // object.
        match.startTimerText.text = match.startTimerText.GetComponent<Text>();
        match.waitPanel = Ui(gui, "WaitPanel", false);
        match.waitTimer = Ui<Text>(match.waitPanel, "Timer");
        match.winMessage = Ui(gui, "WinMessage", false);
        Label(match.winMessage, "Title", "win");
        match.silverForWinner = Ui<Text>(match.winMessage, "Prize");
        match.ratingWin = Ui<Text>(match.winMessage, "Rating");
        match.stars = Ui(match.winMessage, "Stars", false);
        // The stars are inactive Text objects named Star1 to Star3 under an inactive Stars holder.
        match.star1 = Star(match.stars, 1);
        match.star2 = Star(match.stars, 2);
        match.star3 = Star(match.stars, 3);
        match.looseMessage = Ui(gui, "LooseMessage", false);
        Label(match.looseMessage, "Title", "lose");
        match.ratingLoose = Ui<Text>(match.looseMessage, "Rating");
        var dialog = Ui<BotTrialsDialog>(gui, "BotTrialsDialog", false);
        dialog.title = Ui<Text>(dialog, "Title");
        dialog.speech = Ui<Text>(dialog, "Speech");
        var settings = Ui<SettingsMenu>(gui, "SettingsMenu", false);
        settings.giveUpText = Ui<Text>(settings, "GiveUp");
        Tutorial(gui);
        var phrases = Ui<PhrasesMenu>(gui, "PhrasesMenu");
        phrases.buttonPrefab = Resources.Load<PhraseButton>("Prefabs/PhraseButton");
        phrases.radius = 100;
        new GameObject("HandAim", typeof(HandAim)).GetComponent<HandAim>().radius = 1;
    }

    /// <summary>Admin: a test car built from part prefabs (the starting car) and its controls.</summary>
    static void Admin()
    {
        var gui = Common();
        var admin = new GameObject("AdminController", typeof(AdminController)).GetComponent<AdminController>();
        var car = admin.vehicle = new GameObject("AdminVehicle", typeof(Rigidbody2D), typeof(AdminVehicle)).GetComponent<AdminVehicle>();
        car.maxMotorTorque = 1000;
        car.bodyObject = Resources.Load<BodyBase>("Bundles/buggy");
        // Slot keys are strings written straight into heirarchy.dic. Resources.Load returns null
        // for a missing prefab, which would leave a null part in that slot.
        foreach (var (slot, part) in new[] { ("1", "pilot"), ("2", "spring"), ("2-1", "wheel"), ("3", "spring"), ("3-1", "wheel"), ("4", "crossbow") })
            car.heirarchy.dic[slot] = Resources.Load<Additional>("Bundles/" + part);
        admin.weaponsGrid = Ui(gui, "Weapons").transform;
        admin.mechsGrid = Ui(gui, "Mechs").transform;
        admin.jumpButton = Ui<JumpButton>(gui, "JumpButton", false);
        admin.accelerateButton = Ui<AccelerateButton>(gui, "AccelerateButton", false);
    }

    static GameObject Star(GameObject stars, int i)
    {
        var t = Ui<Text>(stars, "Star" + i, false);
        t.text = "*";
        return t.gameObject;
    }
}
