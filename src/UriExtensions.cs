using System;
using System.Collections.Generic;

public static class UriExtensions
{
    /// <summary>
    /// The query parameters, decoded: "?a=1&amp;b=x%20y" gives {a: "1", b: "x y"}. A name without
    /// "=" gets an empty value; when a name repeats, the last value wins.
    /// </summary>
    public static Dictionary<string, string> ParseQueryString(this Uri uri)
    {
        var result = new Dictionary<string, string>();
        string query = uri.Query;
        if (query.StartsWith("?"))
        {
            query = query.Substring(1);
        }

        foreach (string pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
        {
            int equals = pair.IndexOf('=');
            string name = equals < 0 ? pair : pair.Substring(0, equals);
            string value = equals < 0 ? string.Empty : pair.Substring(equals + 1);
            result[Decode(name)] = Decode(value);
        }
        return result;
    }

    private static string Decode(string part)
    {
        return Uri.UnescapeDataString(part.Replace('+', ' '));
    }
}
