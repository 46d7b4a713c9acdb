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
            List<string> list = new List<string>();
            string text2;
            while ((text2 = stringReader.ReadLine()) != null)
            {
                if (text2.Length > 0 && text2[0] != '#')
                {
                    list.Add(text2);
                }
            }
            if (list.Count <= 1)
            {
                throw new InvalidOperationException("lines.Count is " + list.Count);
            }
            string text3 = list[0];
            string text4 = list[1];
            int num = text3.IndexOf('=');
            int num2 = text4.IndexOf("=");
            if (num == -1 || num2 == -1)
            {
                throw new InvalidOperationException("posVersion == -1 || posDate == -1");
            }
            text2 = text3.Substring(num + 1);
            Number = text2;
            text2 = text4.Substring(num2 + 1);
            Date = text2.Replace("\\", string.Empty).Replace("\"", string.Empty);
        }
    }
}
