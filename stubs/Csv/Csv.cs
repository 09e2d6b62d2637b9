// Stands in for the CSV helpers CsvParser2 (CSV text to rows of fields) and CsvFileWriter (rows to a CSV file).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

public static class CsvParser2
{
	/// <summary>Rows of fields; a quoted field may hold commas, line breaks and doubled quotes.</summary>
	public static string[][] Parse(string text)
	{
		var rows = new List<string[]>();
		var row = new List<string>();
		var field = new StringBuilder();
		bool quoted = false, lineStarted = false;
		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			if (quoted)
			{
				if (c != '"')
					field.Append(c);
				else if (i + 1 < text.Length && text[i + 1] == '"')
					field.Append(text[++i]);
				else
					quoted = false;
				continue;
			}
			if (c == '\r' || c == '\n')
			{
				if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
					i++;
				row.Add(field.ToString());
				rows.Add(row.ToArray());
				row.Clear();
				field.Clear();
				lineStarted = false;
				continue;
			}
			lineStarted = true;
			if (c == '"' && field.Length == 0)
				quoted = true;
			else if (c == ',')
			{
				row.Add(field.ToString());
				field.Clear();
			}
			else
				field.Append(c);
		}
		if (lineStarted)
		{
			row.Add(field.ToString());
			rows.Add(row.ToArray());
		}
		return rows.ToArray();
	}
}

public class CsvFileWriter : StreamWriter
{
	static readonly char[] special = { ',', '"', '\r', '\n' };

	public CsvFileWriter(string filename) : base(filename) { }

	public void WriteRow(List<string> row) =>
		WriteLine(string.Join(",", row.Select(s => s.IndexOfAny(special) < 0 ? s : "\"" + s.Replace("\"", "\"\"") + "\"")));
}
