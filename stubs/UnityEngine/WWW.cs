// Stand-in for the Unity engine's WWW: a GET, or a POST with headers, over HTTP with HttpClient.
// LEVELS_DB_URL points the game's levels database at this machine: a URL that starts with
// https://levels-db.example has that start replaced by its value.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine {
    /// <summary>
    /// Sends each request at once through one shared HttpClient with a five-second timeout. A
    /// failure or a non-success status sets error instead of text, and Wait blocks until the
    /// request ends.
    /// </summary>
    public class WWW {
        const string LevelsDb = "https://levels-db.example";
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        readonly Task request;

        public string text { get; private set; } = "";
        public string error { get; private set; }

        public WWW(string url) {
            request = Send(new HttpRequestMessage(HttpMethod.Get, Resolve(url)));
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers) {
            var message = new HttpRequestMessage(HttpMethod.Post, Resolve(url)) { Content = new ByteArrayContent(postData) };
            foreach (KeyValuePair<string, string> header in headers)
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            request = Send(message);
        }

        static string Resolve(string url) {
            string local = Environment.GetEnvironmentVariable("LEVELS_DB_URL");
            return !string.IsNullOrEmpty(local) && url.StartsWith(LevelsDb) ? local.TrimEnd('/') + url.Substring(LevelsDb.Length) : url;
        }

        async Task Send(HttpRequestMessage message) {
            try {
                using HttpResponseMessage response = await client.SendAsync(message).ConfigureAwait(false);
                string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (response.IsSuccessStatusCode) text = body;
                else error = (int)response.StatusCode + " " + response.ReasonPhrase;
            } catch (Exception e) {
                error = e.Message;
            }
        }

        internal void Wait() => request.Wait();
    }
}
