/*
 * Small extensions: set an Image's alpha, join any sequence with a separator string, and parse a
 * delimited string into integers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class ExtensionMethods {
    public static void SetAlpha(this Image image, float alpha) {
        // Color is a struct, so it is copied, changed and assigned back.
        Color c = image.color;
        c.a = alpha;
        image.color = c;
    }

    /// <summary>
    /// Called on the separator: ", ".Join(new[] {1, 2, 3}) gives "1, 2, 3", and an empty sequence
    /// gives an empty string.
    /// </summary>
    public static string Join<T>(this string joinWith, IEnumerable<T> list) {
        if (list == null) {
            throw new System.ArgumentNullException("list");
        }
        if (joinWith == null) {
            throw new System.ArgumentNullException("joinWith");
        }

        var result = new StringBuilder();
        using (var enumerator = list.GetEnumerator()) {
            if (!enumerator.MoveNext()) { return string.Empty; }
            while (true) {
                result.Append(enumerator.Current);

                if (!enumerator.MoveNext()) break;

                result.Append(joinWith);
            }
        }

        return result.ToString();
    }

    /// <summary>
    /// Pieces that aren't integers are dropped: "1,x,3" gives [1, 3], and an empty string gives an
    /// empty list.
    /// </summary>
    public static List<int> SplitToInts(this string sNumbers, char delimiter = ',')
      => sNumbers
        .Split(delimiter)
        .Where(x => int.TryParse(x, out int _))
        .Select(int.Parse)
        .ToList()
        ;
}
