// Stand-in for the maker's utility library (CommonLibrary): string and collection extensions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CommonLibrary.Extensions
{
    public static class StringExtensions
    {
        public static string ToHtmlNewLine(this string text)
        {
            return text?.Replace("\r\n", "\n").Replace("\n", "<br/>");
        }

        /// <summary>
        /// Encodes each character as its character code, so that the text can travel in a URL query.
        /// </summary>
        public static string EncryptByCharCode(this string text)
        {
            return string.Join(".", (text ?? string.Empty).Select(c => ((int)c).ToString()));
        }

        /// <summary>
        /// Turns a file path or URL into a URL of the given scheme (dswebapp:///path/to/file).
        /// </summary>
        public static string ToSchemeUrl(this string pathOrUrl, string scheme)
        {
            var uri = Path.IsPathRooted(pathOrUrl)
                ? new Uri(Path.GetFullPath(pathOrUrl))
                : new Uri(pathOrUrl, UriKind.Absolute);
            return scheme + uri.AbsoluteUri.Substring(uri.Scheme.Length);
        }
    }

    public static class CollectionExtensions
    {
        public static void ToggleValue<T>(this ICollection<T> collection, T value, bool on)
        {
            if (on && !collection.Contains(value))
            {
                collection.Add(value);
            }
            else if (!on)
            {
                collection.Remove(value);
            }
        }
    }
}
