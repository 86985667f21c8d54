/*
 * Reads one value from a Uri's query string. Pairs are split on '&' and '=', keys have a leading
 * '?' and spaces trimmed, and the matching value is unescaped. It returns null when no pair has
 * the key.
 */
using System;

namespace App.Controller.Chat
{
    public static class UriExtensions
    {
        public static string GetQueryValue(this Uri uri, string searchKey)
        {
            var searchList = uri.Query.Split('&');

            foreach (var query in searchList)
            {
                var split = query.Split('=');
                if (split.Length > 1)
                {
                    var key = split[0].Trim('?', ' ');
                    var value = split[1].Trim();

                    if (searchKey == key)
                    {
                        return Uri.UnescapeDataString(value);
                    }
                }
            }

            return null;
        }
    }
}
