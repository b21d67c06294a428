/*
 * Registers the five scenes with Host and supplies a builder for each that creates its objects and
 * components in code, wiring serialized fields by hand. Every builder starts from Common, which
 * makes the Core, sound, event, camera and canvas objects. Each builder then hangs named UI
 * objects off the canvas through the Ui helpers.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The scenes' rosters in build order: the root objects and components each scene holds. Art and
/// layout are missing; serialized references left unset get the engine's blank placeholders.
/// </summary>
public static partial class Scenes
{
    public static void Register()
    {
        // Registration order is the build order, so Login is scene 0, the scene GameApp.Boot
        // loads.
        Host.RegisterScene("Login", Login);
        Host.RegisterScene("Updates", Updates);
        Host.RegisterScene("Main", MainMenu);
        Host.RegisterScene("War", War);
        Host.RegisterScene("Admin", Admin);
    }

    static void Login()
    {
        var gui = Common();
        Ui<PanelLangs>(gui, "PanelLangs", false);
        var lp = Ui<LoginPanel>(gui, "LoginPanel");
        var login = Ui(lp, "Login");
        var verify = Ui(lp, "Verify", false);
        var singup = Ui(lp, "Singup", false);
        lp.panels = new[] { login, verify, singup };
        lp.logEmail = Ui<InputField>(login, "Email");
        lp.logPassword = Ui<InputField>(login, "Password");
        lp.verEmail = Ui<InputField>(verify, "Email");
        lp.verCode = Ui<InputField>(verify, "Code");
        lp.singEmail = Ui<InputField>(singup, "Email");
        lp.singName = Ui<InputField>(singup, "Name");
        lp.singPassword = Ui<InputField>(singup, "Password");
        lp.singPasswordRepeat = Ui<InputField>(singup, "PasswordRepeat");
        lp.gp_login = Label(login, "GPLogin", "login_gp");
        Label(login, "Title", "login");
    }

    static void Updates()
    {
        var gui = Common();
        gui.progress.gameObject.SetActive(true);
        new GameObject("Updates", typeof(UpdatesController));
    }

    /// <summary>Core (kept across scenes; later copies remove themselves), sounds, camera and the Gui canvas (its progress bar shown only in "Updates").</summary>
    static Gui Common()
    {
        new GameObject("Core", typeof(Core), typeof(BundlesManager));
        new GameObject("SoundManager", typeof(SoundManager));
        new GameObject("EventSystem", typeof(EventSystem));
        new GameObject("Main Camera", typeof(Camera), typeof(MobileRaycaster));
        var gui = new GameObject("Gui", typeof(RectTransform), typeof(Canvas), typeof(Gui)).GetComponent<Gui>();
        gui.loading = Ui(gui, "Loading", false);
        gui.loadingOverlay = Ui(gui, "LoadingOverlay", false);
        gui.progress = Ui<ProgressBar>(gui, "Progress", false);
        var confirm = Ui<ConfirmPanel>(gui, "ConfirmPanel", false);
        confirm.goldText = Price(confirm, "Gold", out confirm.gold);
        confirm.silverText = Price(confirm, "Silver", out confirm.silver);
        confirm.crystalText = Price(confirm, "Crystal", out confirm.crystal);
        return gui;
    }

    static GameObject Ui(object parent, string name, bool active = true, params Type[] components)
    {
        // A RectTransform is always added first, so every object built here is a UI object even
        // when no other component is asked for.
        var go = new GameObject(name, components.Prepend(typeof(RectTransform)).ToArray());
        // parent may be a GameObject or any Component; anything else throws InvalidCastException.
        // Passing false for worldPositionStays keeps the new object's local values instead of
        // preserving its world placement.
        go.transform.SetParent(parent is GameObject g ? g.transform : ((Component)parent).transform, false);
        // The object is deactivated after parenting, so an inactive panel is inactive by its own
        // flag, which GameApp's panel listing reads.
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Returns the T component that Ui added.
    /// </summary>
    static T Ui<T>(object parent, string name, bool active = true) where T : Component => Ui(parent, name, active, typeof(T)).GetComponent<T>();

    static Localization Label(object parent, string name, string phrase)
    {
        // A label carries both Text and Localization, and phrase is set on the Localization.
        var l = Ui(parent, name, true, typeof(Text), typeof(Localization)).GetComponent<Localization>();
        l.phrase = phrase;
        return l;
    }
}
