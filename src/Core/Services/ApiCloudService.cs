/*
 * Sends JSON requests to the server URL in ApplicationData and returns the outcome as Result
 * values. Every public call goes through SendAsync. SendAsync first checks reachability, then
 * sends a GET when there is no body or a POST with a JSON body. It turns the reply bytes into the
 * requested type. Transport errors and non-success statuses become Result.Fail with a readable
 * message, preferring the server's own error text. PostWithAccountAsync adds the stored account
 * credentials before posting.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using CommonLibrary.Exceptions;
using CommonLibrary.Network;
using GroundSchool.Core.DataModels.UserDatabase;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TinyIoC;

namespace GroundSchool.Core.Services
{
    /// <summary>The one HTTP client of Core, to ApplicationData.ServerUrl. Failures come back as Result.Fail, never as exceptions.</summary>
    public class ApiCloudService
    {
        public const string Unreachable = "The server cannot be reached. Please check your network connection.";
        public const string NoAccount = "Please sign in to your Ground School Cloud account first.";

        /// <summary>
        /// Shared by all instances. A request running past 5 seconds throws, and the catch in
        /// SendAsync reports it as Unreachable.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        readonly Reachability reachability;

        public ApiCloudService(Reachability reachability)
        {
            this.reachability = reachability;
        }

        /// <summary>For the parts that are not given one (update, unlock, study status, messages).</summary>
        internal static ApiCloudService Default => new ApiCloudService(TinyIoCContainer.Current.Resolve<Reachability>());

        public Task<Result<JToken>> GetAsync(string path) => SendAsync(path, null, Parse);

        /// <summary>
        /// Returns the reply bytes unchanged, so reading it cannot fail.
        /// </summary>
        public Task<Result<byte[]>> GetBytesAsync(string path) => SendAsync(path, null, b => b);

        public Task<Result<JToken>> PostAsync(string path, object body) => SendAsync(path, body, Parse);

        /// <summary>Posts with the "email" and "password" of the cloud account (UserSetting).</summary>
        public Task<Result<JToken>> PostWithAccountAsync(string path, JObject body = null)
        {
            var email = UserSetting.Email;
            // Without a stored email no request is sent.
            if (string.IsNullOrWhiteSpace(email))
                return Task.FromResult(Result.Fail<JToken>(NoAccount));
            // A missing body is created; any email or password keys a caller set are overwritten.
            body = body ?? new JObject();
            body["email"] = email.Trim();
            body["password"] = UserSetting.Password;
            return PostAsync(path, body);
        }

        static JToken Parse(byte[] data) =>
            JsonConvert.DeserializeObject<JToken>(Encoding.UTF8.GetString(data), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });

        async Task<Result<T>> SendAsync<T>(string path, object body, Func<byte[], T> read)
        {
            byte[] data;
            try
            {
                var server = ApplicationData.Instance.ServerUrl;
                // The reachability check runs on a pool thread so the caller is not blocked.
                if (!await Task.Run(() => reachability.IsHostReachable(server)).ConfigureAwait(false))
                    return Result.Fail<T>(Unreachable);
                // The relative path is resolved against the server URL by Uri rules.
                var request = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, new Uri(new Uri(server), path));
                if (body != null)
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                using (var response = await client.SendAsync(request).ConfigureAwait(false))
                {
                    // The body is read before the status check so an error reply's text can be
                    // used.
                    data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                        return Result.Fail<T>(ErrorOf(data) ?? $"The server answered {(int)response.StatusCode} {response.ReasonPhrase}.");
                }
            }
            catch (Exception)
            {
                // Any failure here, including a malformed server URL, is reported as unreachable.
                return Result.Fail<T>(Unreachable);
            }
            try
            {
                // Only JSON errors from reading are caught here.
                return Result.Ok(read(data));
            }
            catch (JsonException)
            {
                return Result.Fail<T>("The server sent an answer that cannot be read.");
            }
        }

        static string ErrorOf(byte[] data)
        {
            try
            {
                // A reply that is not a JSON object, or has no "error" key, gives null.
                return (string)(Parse(data) as JObject)?["error"];
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }

    /// <summary>The cloud account's user, as the server answers a sign-in.</summary>
    public class CloudUser
    {
        public string Email { get; set; }

        public string FullName { get; set; }
    }

    internal static class ResultExtensions
    {
        /// <summary>
        /// map runs only on success; a failure carries its error over unchanged.
        /// </summary>
        public static Result<TOut> Map<TIn, TOut>(this Result<TIn> result, Func<TIn, TOut> map) =>
            result.IsSuccess ? Result.Ok(map(result.Value)) : Result.Fail<TOut>(result.Error);

        /// <summary>Waits for a call made on a background thread (the client never resumes on the caller's context).</summary>
        public static T Sync<T>(this Task<T> task) => task.GetAwaiter().GetResult();
    }
}
