// Stand-in for the Unity services the game calls: UnityEngine.Analytics (CustomEvent, recorded), RemoteSettings (the
// values of the JSON file named by the environment variable GAME_REMOTE_SETTINGS, else the defaults),
// UnityEngine.Advertisements (no ad is ready or shown by itself, a Show gets ShowResult.Failed; only a test that sets
// Ready has an ad start, and only its call to Finish ends it), UnityEngine.Purchasing
// (IAPButton, Product, PurchaseFailureReason: nothing is ever bought; only a caller invoking onPurchaseComplete raises
// a completion) and the UnityEngine.AI namespace (NavMeshAgent, unused).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok = 0 }

    public static class Analytics
    {
        public static readonly List<KeyValuePair<string, IDictionary<string, object>>> Events = new List<KeyValuePair<string, IDictionary<string, object>>>();

        public static AnalyticsResult CustomEvent(string customEventName)
        {
            return CustomEvent(customEventName, null);
        }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Events.Add(new KeyValuePair<string, IDictionary<string, object>>(customEventName, eventData));
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine
{
    public static class RemoteSettings
    {
        static JObject s_Values = new JObject();

        // A subscriber gets the service's answer at once: the values of the JSON file ({"key": value, ...}) named by the
        // environment variable GAME_REMOTE_SETTINGS, or none (every key gives its default).
        public static event Action Updated
        {
            add
            {
                string file = Environment.GetEnvironmentVariable("GAME_REMOTE_SETTINGS");
                s_Values = string.IsNullOrEmpty(file) ? new JObject() : JObject.Parse(File.ReadAllText(file));
                value();
            }
            remove { }
        }

        public static float GetFloat(string key, float defaultValue = 0f) { JToken v = s_Values[key]; return v != null ? (float)v : defaultValue; }
        public static int GetInt(string key, int defaultValue = 0) { JToken v = s_Values[key]; return v != null ? (int)v : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { JToken v = s_Values[key]; return v != null ? (string)v : defaultValue; }
    }
}

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed = 0, Skipped = 1, Finished = 2 }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static readonly List<string> ShowRequests = new List<string>();

        public static bool Ready;
        static ShowOptions s_Showing;

        public static bool isShowing { get { return s_Showing != null; } }
        public static bool IsReady(string placementId) { return Ready; }

        public static void Show(string placementId, ShowOptions options)
        {
            ShowRequests.Add(placementId);
            if (Ready) s_Showing = options ?? new ShowOptions();
            else if (options != null && options.resultCallback != null) options.resultCallback(ShowResult.Failed);
        }

        // ends the ad being shown with result (a test's call: the player watched it)
        public static void Finish(ShowResult result)
        {
            ShowOptions o = s_Showing;
            s_Showing = null;
            if (o != null && o.resultCallback != null) o.resultCallback(result);
        }

        internal static void Reset() { ShowRequests.Clear(); Ready = false; s_Showing = null; }
    }
}

namespace UnityEngine.Purchasing
{
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    public class ProductDefinition
    {
        public string id;
    }

    public class ProductMetadata
    {
        public string localizedTitle;
    }

    public class Product
    {
        public ProductDefinition definition = new ProductDefinition();
        public ProductMetadata metadata = new ProductMetadata();

        public Product(string id, string localizedTitle) { definition.id = id; metadata.localizedTitle = localizedTitle; }
    }

    public class IAPButton : MonoBehaviour
    {
        [Serializable] public class OnPurchaseCompletedEvent : UnityEngine.Events.UnityEvent<Product> { }
        [Serializable] public class OnPurchaseFailedEvent : UnityEngine.Events.UnityEvent<Product, PurchaseFailureReason> { }

        public string productId;
        public OnPurchaseCompletedEvent onPurchaseComplete = new OnPurchaseCompletedEvent();
        public OnPurchaseFailedEvent onPurchaseFailed = new OnPurchaseFailedEvent();
    }
}

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
    }
}
