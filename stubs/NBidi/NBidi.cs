// Stand-in for the NBidi library's NBidi.NBidi.LogicalToVisual: reverses each run of right-to-left letters for display (no full bidi algorithm).
using System.Text;

namespace NBidi
{
    public static class NBidi
    {
        /// <summary>
        /// Returns the text with each run of right-to-left letters (Hebrew U+0590-U+05FF, Arabic
        /// U+0600-U+06FF) reversed in place; spaces between two right-to-left letters belong to the run.
        /// Everything else keeps its place and order. Null gives null.
        /// </summary>
        public static string LogicalToVisual(string logical)
        {
            if (string.IsNullOrEmpty(logical))
            {
                return logical;
            }

            var sb = new StringBuilder(logical.Length);
            int i = 0;
            while (i < logical.Length)
            {
                if (!IsRtl(logical[i]))
                {
                    sb.Append(logical[i]);
                    i++;
                    continue;
                }

                // The run ends at its last right-to-left letter; spaces count only when another
                // right-to-left letter follows them.
                int end = i;
                int j = i + 1;
                while (j < logical.Length)
                {
                    if (IsRtl(logical[j]))
                    {
                        end = j;
                        j++;
                    }
                    else if (logical[j] == ' ')
                    {
                        j++;
                    }
                    else
                    {
                        break;
                    }
                }

                for (int k = end; k >= i; k--)
                {
                    sb.Append(logical[k]);
                }
                i = end + 1;
            }

            return sb.ToString();
        }

        private static bool IsRtl(char c)
        {
            return (c >= '\u0590' && c <= '\u05FF') || (c >= '\u0600' && c <= '\u06FF');
        }
    }
}
