/*
 * Stores and reads typed values in the ASP.NET Core session by round-tripping them through
 * Newtonsoft JSON strings.
 */
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace WelsaDex.Session.Extensions;

internal static class SessionExtensions
{
    internal static void Set<T>(this ISession session, string key, T value)
    {
        session.SetString(key, JsonConvert.SerializeObject(value));
    }

    internal static T Get<T>(this ISession session, string key)
    {
        var value = session.GetString(key);
        // A missing key gives default(T), which is null for the strings and arrays the accessor
        // reads.
        return value == null ? default(T) : JsonConvert.DeserializeObject<T>(value);
    }
}
