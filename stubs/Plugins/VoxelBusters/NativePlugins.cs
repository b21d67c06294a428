// Stand-in for VoxelBusters Native Plugins (notifications, store link, game services sign-in, media library, billing; no device), written from the game's calls.
using System;
using System.Collections.Generic;
using UnityEngine;
using VoxelBusters.NativePlugins;

public static class NPBinding
{
    public static NotificationService NotificationService { get; private set; } = new NotificationService();
    public static Utility Utility { get; private set; } = new Utility();
    public static UI UI { get; } = new UI();
    public static GameServices GameServices { get; private set; } = new GameServices();
    public static MediaLibrary MediaLibrary { get; private set; } = new MediaLibrary();
    public static Billing Billing { get; private set; } = new Billing();

    internal static void Reset()
    {
        NotificationService = new NotificationService();
        Utility = new Utility();
        GameServices = new GameServices();
        MediaLibrary = new MediaLibrary();
        Billing = new Billing();
        Billing.ClearEvents();
    }
}

/// <summary>A product id on one platform.</summary>
public class PlatformID
{
    public RuntimePlatform Platform { get; }
    public string Value { get; }

    PlatformID(RuntimePlatform platform, string value)
    {
        Platform = platform;
        Value = value;
    }

    public static PlatformID Editor(string id) => new PlatformID(RuntimePlatform.WindowsEditor, id);
    public static PlatformID Android(string id) => new PlatformID(RuntimePlatform.Android, id);
    public static PlatformID IOS(string id) => new PlatformID(RuntimePlatform.IPhonePlayer, id);
}

namespace VoxelBusters.NativePlugins
{
    [Flags]
    public enum NotificationType { None = 0, Badge = 1, Sound = 2, Alert = 4 }

    public enum eNotificationRepeatInterval { NONE, MINUTE, HOUR, DAY, WEEK, MONTH, YEAR }

    public class CrossPlatformNotification
    {
        public string AlertBody;
        public DateTime FireDate;
        public eNotificationRepeatInterval RepeatInterval;
        public string SoundName;
        public iOSSpecificProperties iOSProperties;
        public AndroidSpecificProperties AndroidProperties;

        public class iOSSpecificProperties
        {
            public string AlertAction;
            public bool HasAction;
        }

        public class AndroidSpecificProperties
        {
            public string ContentTitle;
            public string LargeIcon;
        }
    }

    /// <summary>Keeps what is scheduled (the device would fire it).</summary>
    public class NotificationService
    {
        internal NotificationType types;
        internal readonly Dictionary<string, CrossPlatformNotification> scheduled = new Dictionary<string, CrossPlatformNotification>();
        int lastId;

        public void RegisterNotificationTypes(NotificationType notificationTypes) => types = notificationTypes;
        public void CancelAllLocalNotification() => scheduled.Clear();

        public string ScheduleLocalNotification(CrossPlatformNotification notification)
        {
            var id = (++lastId).ToString();
            scheduled[id] = notification;
            Debug.Log("notification scheduled for " + notification.FireDate + ": " + notification.AndroidProperties?.ContentTitle + " / " + notification.AlertBody);
            return id;
        }
    }

    public class Utility
    {
        internal readonly List<string> storeLinks = new List<string>();

        /// <summary>
        /// Only records the id; no store page opens, as the plugin would open one on a device.
        /// </summary>
        public void OpenStoreLink(string applicationID) => storeLinks.Add(applicationID);
    }

    public class UI
    {
        /// <summary>Anchors iPad popovers: nothing to anchor here.</summary>
        public void SetPopoverPointAtLastTouchPosition() { }
    }

    public static class NPSettings
    {
        public static ApplicationSettings Application { get; } = new ApplicationSettings();
        public static UtilitySettings Utility { get; } = new UtilitySettings();
    }

    public class ApplicationSettings
    {
        string storeIdentifier;

        /// <summary>The Android store id is the package name unless set.</summary>
        public string StoreIdentifier
        {
            get => storeIdentifier ?? UnityEngine.Application.identifier;
            set => storeIdentifier = value;
        }
    }

    public class UtilitySettings
    {
        public RateMyAppSettings RateMyApp { get; } = new RateMyAppSettings();
    }

    public class RateMyAppSettings
    {
        public string Title, Message, RateItButtonText, RemindMeLaterButtonText, DontAskButtonText;
    }

    public class GameServices
    {
        public LocalUser LocalUser { get; } = new LocalUser();
    }

    /// <summary>Signs in the host's user on a later frame; with none, sign-in fails.</summary>
    public class LocalUser
    {
        public bool IsAuthenticated { get; private set; }
        public string Identifier { get; private set; }
        public string Alias { get; private set; }

        public void Authenticate(Action<bool, string> onCompletion) =>
            PluginLoop.Later(() =>
            {
                // Signs in whatever account the host set, with no sign-in interface, and a failure
                // always carries the same message.
                var user = NativePluginsHost.GameUser;
                IsAuthenticated = user != null;
                Identifier = user?.Id;
                Alias = user?.Alias;
                onCompletion?.Invoke(IsAuthenticated, IsAuthenticated ? null : "Sign-in cancelled");
            });

        public void SignOut(Action<bool, string> onCompletion) =>
            PluginLoop.Later(() =>
            {
                IsAuthenticated = false;
                Identifier = Alias = null;
                onCompletion?.Invoke(true, null);
            });
    }

    public enum eImageSource { PHOTO_LIBRARY, CAMERA, BOTH }
    public enum ePickImageFinishReason { SUCCESS, CANCELLED, FAILED }

    public class MediaLibrary
    {
        /// <summary>On a later frame: the host's image, else cancelled. Only a scale of 1 is used by the game.</summary>
        public void PickImage(eImageSource source, float scaleFactor, Action<ePickImageFinishReason, Texture2D> onCompletion) =>
            PluginLoop.Later(() =>
            {
                // source and scaleFactor are ignored; the host's texture is passed as it is, with
                // no camera or library picker.
                var image = NativePluginsHost.PickedImage;
                onCompletion?.Invoke(image != null ? ePickImageFinishReason.SUCCESS : ePickImageFinishReason.CANCELLED, image);
            });
    }

    public enum eBillingTransactionState { PURCHASED, FAILED, RESTORED, REFUNDED }
    public enum eBillingTransactionVerificationState { NOT_CHECKED, SUCCESS, FAILED }

    public class BillingProduct
    {
        public string ProductIdentifier { get; private set; }
        public string LocalizedPrice { get; internal set; } = "";

        /// <summary>The product as registered for this device's platform (Android).</summary>
        public static BillingProduct Create(string name, bool isConsumable, params PlatformID[] platformIDs) =>
            new BillingProduct { ProductIdentifier = Array.Find(platformIDs, p => p.Platform == UnityEngine.Application.platform)?.Value };
    }

    public class BillingTransaction
    {
        public string ProductIdentifier { get; internal set; }
        public eBillingTransactionState TransactionState { get; internal set; }
        public eBillingTransactionVerificationState VerificationState { get; private set; }
        public string RawPurchaseData { get; internal set; }
        public string Error { get; internal set; }

        public void OnCustomVerificationFinished(eBillingTransactionVerificationState state) => VerificationState = state;
    }

    /// <summary>Products are listed as requested; a purchase fails unpaid unless a test paid it (NativePluginsHost.PayNextPurchase).</summary>
    public class Billing
    {
        public static event Action<BillingProduct[], string> DidFinishRequestForBillingProductsEvent;
        public static event Action<BillingTransaction> DidFinishProductPurchaseEvent;

        internal readonly List<BillingTransaction> transactions = new List<BillingTransaction>();
        internal string paidReceipt;

        /// <summary>
        /// Depends only on the host flag, not on a store service on the device.
        /// </summary>
        public bool IsAvailable() => !NativePluginsHost.BillingUnavailable;

        public void RequestForBillingProducts(BillingProduct[] products) =>
            PluginLoop.Later(() =>
            {
                // Prices come from NativePluginsHost.Prices instead of a store; a product with no
                // listed price keeps an empty LocalizedPrice, and the error argument is always
                // null.
                foreach (var p in products)
                    if (NativePluginsHost.Prices.TryGetValue(p.ProductIdentifier ?? "", out string price)) p.LocalizedPrice = price;
                DidFinishRequestForBillingProductsEvent?.Invoke(products, null);
            });

        public void BuyProduct(BillingProduct product)
        {
            // No store dialog appears: the result depends only on whether PayNextPurchase left a
            // receipt. The receipt is cleared at once, so it pays for one purchase only.
            var t = new BillingTransaction
            {
                ProductIdentifier = product.ProductIdentifier,
                TransactionState = paidReceipt != null ? eBillingTransactionState.PURCHASED : eBillingTransactionState.FAILED,
                RawPurchaseData = paidReceipt,
                Error = paidReceipt != null ? null : "Purchase not paid",
            };
            paidReceipt = null;
            transactions.Add(t);
            PluginLoop.Later(() => DidFinishProductPurchaseEvent?.Invoke(t));
        }

        internal static void ClearEvents()
        {
            DidFinishRequestForBillingProductsEvent = null;
            DidFinishProductPurchaseEvent = null;
        }
    }

    /// <summary>Host-side control of the VoxelBusters stand-in (start/ and tests only; the game never calls it).</summary>
    public static class NativePluginsHost
    {
        /// <summary>The game-services account that signs in; null: sign-in fails.</summary>
        public static (string Id, string Alias)? GameUser;
        /// <summary>The image the player picks; null: the picker is cancelled.</summary>
        public static Texture2D PickedImage;
        /// <summary>Store prices by product id, shown as LocalizedPrice.</summary>
        public static readonly Dictionary<string, string> Prices = new Dictionary<string, string>();
        /// <summary>The device has no billing service (IsAvailable false).</summary>
        public static bool BillingUnavailable;

        /// <summary>Tests only: the next purchase is paid and carries this receipt.</summary>
        public static void PayNextPurchase(string receipt) => NPBinding.Billing.paidReceipt = receipt;

        public static IReadOnlyList<BillingTransaction> Transactions => NPBinding.Billing.transactions;
        public static IReadOnlyDictionary<string, CrossPlatformNotification> ScheduledNotifications => NPBinding.NotificationService.scheduled;
        public static NotificationType RegisteredNotificationTypes => NPBinding.NotificationService.types;
        public static IReadOnlyList<string> OpenedStoreLinks => NPBinding.Utility.storeLinks;

        public static void Reset()
        {
            GameUser = null;
            PickedImage = null;
            BillingUnavailable = false;
            Prices.Clear();
            NPBinding.Reset();
        }
    }
}
