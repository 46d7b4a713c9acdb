/*
 * Reads a build number and a date once, on first use of the class, from a text resource whose
 * first two non-empty lines not starting with '#' have the form key=value. The first such line
 * supplies Number and the second supplies Date. Any exception thrown here reaches callers as a
 * TypeInitializationException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class BuildNumber
{
    public static string Number { get; private set; }

    public static string Date { get; private set; }

    static BuildNumber()
    {
        TextAsset textAsset = Resources.Load<TextAsset>("version/build-number");
        string text = textAsset.text;
        using (StringReader stringReader = new StringReader(text))
        {
            List<string> lines = new List<string>();
            string line;
            while ((line = stringReader.ReadLine()) != null)
            {
                if (line.Length > 0 && line[0] != '#')
                {
                    lines.Add(line);
                }
            }
            // At least two usable lines are required, because the version and date are read by
            // position.
            if (lines.Count <= 1)
            {
                throw new InvalidOperationException("lines.Count is " + lines.Count);
            }
            string versionLine = lines[0];
            string dateLine = lines[1];
            int posVersion = versionLine.IndexOf('=');
            int posDate = dateLine.IndexOf("=");
            if (posVersion == -1 || posDate == -1)
            {
                throw new InvalidOperationException("posVersion == -1 || posDate == -1");
            }
            // Everything after the first '=' is kept, so "build=123" gives "123".
            Number = versionLine.Substring(posVersion + 1);
            // Backslashes and double quotes are stripped, so a quoted value such as \"abc\"
            // becomes abc.
            Date = dateLine.Substring(posDate + 1).Replace("\\", string.Empty).Replace("\"", string.Empty);
        }
    }
}
