using FennoLix.http;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Web.Script.Serialization;

namespace FennoLix.Http
{
    /// <summary>
    /// HTTP calls of the platform's services. The address is the configured ServiceUrl followed by
    /// the path; each call returns the reply's body as text whatever its status, and a failed
    /// connection throws.
    /// </summary>
    public class HttpTool
    {
        /// <summary>
        /// One client serves every call, so its default 100-second timeout applies to all of them.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        public static string doHttpGet(string url, Hashtable param)
        {
            return doHttpGet(url, param, null);
        }

        public static string doHttpGet(string url, Hashtable param, string token)
        {
            return send(HttpMethod.Get, url + toQuery(url, param), null, token);
        }

        public static string doHttpDelete(string url, Hashtable param, string token)
        {
            return send(HttpMethod.Delete, url + toQuery(url, param), null, token);
        }

        public static string doHttpPost(string url, Hashtable param)
        {
            return doHttpPost(url, param, null);
        }

        public static string doHttpPost(string url, Hashtable param, string token)
        {
            return send(HttpMethod.Post, url, toForm(param), token);
        }

        public static string doHttpPut(string url, Hashtable param, string token)
        {
            return send(HttpMethod.Put, url, toForm(param), token);
        }

        public static string doHttpPost(string url, string json)
        {
            return send(HttpMethod.Post, url, new StringContent(json, Encoding.UTF8, "application/json"), null);
        }

        public static string doHttpPatch(string url, string json, string token)
        {
            return send(new HttpMethod("PATCH"), url, new StringContent(json, Encoding.UTF8, "application/json"), token);
        }

        public static string httpClientUpload(string url, string filePath, Hashtable param, string token)
        {
            MultipartFormDataContent content = new MultipartFormDataContent();
            // The whole file is read into memory and sent in a part named "file".
            content.Add(new ByteArrayContent(File.ReadAllBytes(filePath)), "file", Path.GetFileName(filePath));
            if (param != null)
            {
                foreach (DictionaryEntry entry in param)
                {
                    content.Add(new StringContent(Convert.ToString(entry.Value)), entry.Key.ToString());
                }
            }
            return send(HttpMethod.Post, url, content, token);
        }

        /// <summary>
        /// Writes the file the server sends to filePath and returns {"success":"true"}; otherwise
        /// writes nothing and returns {"success":"false","msg":…} with the server's message.
        /// </summary>
        public static string httpDownload(string url, string filePath, string token)
        {
            // The body is buffered in full before Result returns; a failed connection surfaces as
            // an AggregateException.
            using (HttpResponseMessage response = client.SendAsync(request(HttpMethod.Get, url, null, token)).Result)
            {
                if (response.IsSuccessStatusCode)
                {
                    File.WriteAllBytes(filePath, response.Content.ReadAsByteArrayAsync().Result);
                    return "{\"success\":\"true\"}";
                }
                // The reason phrase is the fallback message; a JSON body with a string "msg"
                // replaces it, and any other body leaves it.
                string msg = response.ReasonPhrase;
                try
                {
                    dynamic obj = new JavaScriptSerializer().Deserialize<dynamic>(response.Content.ReadAsStringAsync().Result);
                    msg = obj["msg"];
                }
                catch (Exception)
                {
                }
                // Serialize quotes and escapes the message. Example: a message of Not Found gives
                // {"success":"false","msg":"Not Found"}.
                return "{\"success\":\"false\",\"msg\":" + new JavaScriptSerializer().Serialize(msg) + "}";
            }
        }

        private static string send(HttpMethod method, string url, HttpContent content, string token)
        {
            using (HttpResponseMessage response = client.SendAsync(request(method, url, content, token)).Result)
            {
                // The status code is ignored, and the body is decoded as UTF-8 whatever charset
                // the reply declares.
                return Encoding.UTF8.GetString(response.Content.ReadAsByteArrayAsync().Result);
            }
        }

        private static HttpRequestMessage request(HttpMethod method, string url, HttpContent content, string token)
        {
            // The path is appended as plain text to the configured address, with no separator
            // added.
            HttpRequestMessage message = new HttpRequestMessage(method, ConfigData.getServiceUrl() + url);
            message.Content = content;
            if (!String.IsNullOrEmpty(token))
            {
                // The token is the whole Authorization value with no scheme added; skipping
                // validation lets a bare token through.
                message.Headers.TryAddWithoutValidation("Authorization", token);
            }
            return message;
        }

        private static string toQuery(string url, Hashtable param)
        {
            if (param == null || param.Count == 0)
            {
                return "";
            }
            // Example: "/a" with x = "1" and y = "b c" gives "?x=1&y=b%20c", in Hashtable order; a
            // url already holding "?" starts with "&" instead.
            StringBuilder sb = new StringBuilder(url.Contains("?") ? "&" : "?");
            foreach (DictionaryEntry entry in param)
            {
                // A null value becomes an empty string, giving "key=".
                sb.Append(Uri.EscapeDataString(entry.Key.ToString())).Append('=').Append(Uri.EscapeDataString(Convert.ToString(entry.Value))).Append('&');
            }
            // Drops the trailing "&".
            return sb.ToString(0, sb.Length - 1);
        }

        private static HttpContent toForm(Hashtable param)
        {
            List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
            if (param != null)
            {
                foreach (DictionaryEntry entry in param)
                {
                    pairs.Add(new KeyValuePair<string, string>(entry.Key.ToString(), Convert.ToString(entry.Value)));
                }
            }
            return new FormUrlEncodedContent(pairs);
        }
    }
}
