// Stand-in for Firebase's Remote Config and Cloud Messaging. A fetch reads the values from the JSON file named
// by REMOTE_CONFIG: unset, the fetch never completes, as with no answer; unreadable, it fails with Error.
using System.Globalization;
using System.Text.Json;

namespace Firebase.RemoteConfig
{
    public enum LastFetchStatus { Success, Failure, Pending }

    public enum FetchFailureReason { Invalid, Throttled, Error }

    public class ConfigInfo
    {
        public LastFetchStatus LastFetchStatus { get; internal set; } = LastFetchStatus.Pending;
        public FetchFailureReason LastFetchFailureReason { get; internal set; }
        public DateTime FetchTime { get; internal set; }
        public DateTime ThrottledEndTime { get; internal set; }
    }

    public struct ConfigValue
    {
        public string StringValue { get; internal set; }
        public double DoubleValue => double.TryParse(StringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : 0;
        public long LongValue => (long)DoubleValue;
    }

    public static class FirebaseRemoteConfig
    {
        private static Dictionary<string, string> defaults = new Dictionary<string, string>();
        private static Dictionary<string, string> fetched;
        private static Dictionary<string, string> active = new Dictionary<string, string>();

        public static ConfigInfo Info { get; } = new ConfigInfo();

        public static void SetDefaults(IDictionary<string, object> defaultValues)
        {
            defaults = defaultValues.ToDictionary(p => p.Key, p => Convert.ToString(p.Value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The stub ignores cacheExpiration and reads the file anew on every call, whereas Firebase
        /// serves its cached values until the expiration has passed.
        /// </summary>
        public static Task FetchAsync(TimeSpan cacheExpiration)
        {
            string file = Environment.GetEnvironmentVariable("REMOTE_CONFIG");
            if (file == null)
            {
                Info.LastFetchStatus = LastFetchStatus.Pending;
                return new TaskCompletionSource().Task;
            }
            try
            {
                fetched = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file))
                    .ToDictionary(p => p.Key, p => p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText());
                Info.LastFetchStatus = LastFetchStatus.Success;
                Info.FetchTime = DateTime.Now;
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                Info.LastFetchStatus = LastFetchStatus.Failure;
                Info.LastFetchFailureReason = FetchFailureReason.Error;
                return Task.FromException(e);
            }
        }

        /// <summary>The fetched values become the active ones; keys they lack fall back on the defaults.</summary>
        public static bool ActivateFetched()
        {
            if (fetched == null)
            {
                return false;
            }
            active = fetched;
            fetched = null;
            return true;
        }

        public static ConfigValue GetValue(string key)
        {
            string value;
            return new ConfigValue { StringValue = active.TryGetValue(key, out value) || defaults.TryGetValue(key, out value) ? value : "" };
        }
    }
}

namespace Firebase.Messaging
{
    /// <summary>
    /// This stub carries no token, unlike Firebase's event args, whose Token property holds the
    /// registration token.
    /// </summary>
    public class TokenReceivedEventArgs : EventArgs
    {
    }

    public class FirebaseMessage
    {
        public string From { get; internal set; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public FirebaseMessage Message { get; internal set; }
    }

    public static class FirebaseMessaging
    {
        /// <summary>Registration hands the token to each new subscriber.</summary>
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            // A handler is called at once with a null sender and is never stored, so removing it
            // does nothing. Firebase instead keeps its handlers and raises the event when a token
            // arrives.
            add => value(null, new TokenReceivedEventArgs());
            remove { }
        }

        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

        /// <summary>Plays the sender: delivers a message to every subscriber.</summary>
        public static void Deliver(string from)
        {
            MessageReceived?.Invoke(null, new MessageReceivedEventArgs { Message = new FirebaseMessage { From = from } });
        }
    }
}
