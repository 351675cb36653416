/*
 * Builds signed service requests and helpers around them. CreateWebApiRequestMessage adds the key
 * code and an HMAC-SHA256 hash of either the query string or the form body. EncryptApiKey computes
 * that hash as hex. PrepareQueryString joins URL values, and Deserialize reads JSON replies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Net;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Security.Cryptography;

namespace GaltaRo.Shared
{
	public class ApiUtils
	{
        private static readonly System.Text.Encoding encoding = System.Text.Encoding.UTF8;

        /// <summary>
        /// Payload must be a byte array in the binary branch and a string otherwise; any other type
        /// makes the cast throw InvalidCastException.
        /// </summary>
        public static HttpRequestMessage CreateWebApiRequestMessage(string keyCode, string url, object payload, HttpMethod method, bool binary = false)
        {
            var request = new HttpRequestMessage();
            request.Headers.Add("Accept", "application/json");
            request.Method = method;
            request.RequestUri = new Uri(url);
            
            if (binary)
            {
                var query = request.RequestUri.Query;
                // Substring(1) drops the leading '?', so the hash covers only the name=value
                // pairs.
                request.Headers.Add(Keys.HashHeader, EncryptApiKey(Keys.ApiKey, query.Substring(1)));

                request.Headers.Add(Keys.PublicHeader, keyCode);
                var bytes = (byte[])payload;
                request.Content = bytes != null ? new ByteArrayContent(bytes, 0, bytes.Length) : null;
            }
            else
            {
                // An empty or null payload becomes the body test=test, so the hashed text and the
                // content are never empty.
                var data = string.IsNullOrEmpty((string)payload) ? "test=test" : (string)payload;
                request.Headers.Add(Keys.HashHeader, EncryptApiKey(Keys.ApiKey, data));

                request.Headers.Add(Keys.PublicHeader, keyCode);
                request.Content = data != null ? new StringContent(data, Encoding.UTF8, "application/x-www-form-urlencoded") : null;
            }

            return request;
        }

        /// <summary>
        /// Despite the name this computes an HMAC-SHA256 of message keyed with key, both as UTF-8;
        /// the 32-byte digest becomes 64 hex characters.
        /// </summary>
        public static string EncryptApiKey(string key, string message)
        {
            byte[] keyByte = encoding.GetBytes(key);
            using (var hmacsha256 = new HMACSHA256(keyByte))
            {
                hmacsha256.ComputeHash(encoding.GetBytes(message));

                return ByteToString(hmacsha256.Hash);
            }
        }

        static string ByteToString(byte[] buff)
        {
            string sbinary = "";
            for (int i = 0; i < buff.Length; i++)
            {
                // X2 gives two uppercase hex digits per byte, e.g. 10 becomes 0A.
                sbinary += buff[i].ToString("X2");
            }
            return sbinary;
        }

        public static string PrepareQueryString(Dictionary<string, string> values)
        {
            if (values == null || values.Count == 0)
                return string.Empty;

            // Only values are URL-encoded and keys are used as given, e.g. {"q":"a b"} becomes
            // q=a+b.
            var items = from x in values select x.Key + "=" + WebUtility.UrlEncode(x.Value);
            return string.Join("&", items);
        }

        public static string PrepareQueryString(Dictionary<string, object> values)
        {
            if (values == null || values.Count == 0)
                return string.Empty;

            // A null value yields key= with nothing after it.
            var items = from x in values select x.Key + "=" + (x.Value != null ? WebUtility.UrlEncode(x.Value.ToString()) : string.Empty);
            return string.Join("&", items);
        }

        public static T Deserialize<T>(string content, JsonSerializerSettings settings = null) where T: class
        {
            if (settings == null)
                settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

            var result = JsonConvert.DeserializeObject<T>(content, settings);
            return result;
        }
    }
}
