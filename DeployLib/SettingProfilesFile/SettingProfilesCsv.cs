using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DeployLib.SettingProfilesFile
{
    /// <summary>CSV text (RFC 4180: fields with a comma, quote or line break are quoted, quotes doubled).</summary>
    public static class SettingProfilesCsv
    {
        public static List<string[]> Read(string text)
        {
            var rows = new List<string[]>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < text.Length && text[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else if (c == '"')
                    {
                        quoted = false;
                    }
                    else
                    {
                        field.Append(c);
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                }
                else if (c == ',')
                {
                    row.Add(field.ToString());
                    field.Clear();
                }
                else if (c == '\n')
                {
                    row.Add(field.ToString().TrimEnd('\r'));
                    field.Clear();
                    rows.Add(row.ToArray());
                    row.Clear();
                }
                else
                {
                    field.Append(c);
                }
            }
            if (field.Length > 0 || row.Count > 0)
            {
                row.Add(field.ToString());
                rows.Add(row.ToArray());
            }
            return rows;
        }

        public static string Write(IEnumerable<string[]> rows)
        {
            var text = new StringBuilder();
            foreach (var row in rows)
            {
                text.Append(string.Join(",", row.Select(Quote))).Append("\r\n");
            }
            return text.ToString();
        }

        private static string Quote(string field)
        {
            field = field ?? string.Empty;
            return field.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? field : "\"" + field.Replace("\"", "\"\"") + "\"";
        }
    }
}
