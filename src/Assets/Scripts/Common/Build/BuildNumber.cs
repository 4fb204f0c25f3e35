/*
 * Loads a text resource once, in the static constructor, and keeps its first two non-empty lines
 * that don't start with '#'. Number and Date take the text after the first '=' on those lines, and
 * the date also loses its backslashes and double quotes.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class BuildNumber
{
	public static string Number { get; private set; }
	public static string Date { get; private set; }

	static BuildNumber()
	{
		var text = Resources.Load<TextAsset>("version/build-number").text;
		using (var stringReader = new StringReader(text))
		{
			var lines = new List<string>();
			string line;
			while ((line = stringReader.ReadLine()) != null)
			{
				if (line.Length > 0 && line[0] != '#')
				{
					lines.Add(line);
				}
			}

			// Fewer than two kept lines throws here, and any throw in a static constructor
			// surfaces as a TypeInitializationException on first access.
			if (lines.Count <= 1)
			{
				throw new System.InvalidOperationException("lines.Count is " + lines.Count);
			}

			string lineVersion = lines[0], lineDate = lines[1];
			int posVersion = lineVersion.IndexOf('='), posDate = lineDate.IndexOf("=");

			if (posVersion == -1 || posDate == -1)
			{
				throw new System.InvalidOperationException("posVersion == -1 || posDate == -1");
			}

			Number = lineVersion.Substring(posVersion + 1);
			Date = lineDate.Substring(posDate + 1).Replace("\\", string.Empty).Replace("\"", string.Empty);
		}
	}
}
