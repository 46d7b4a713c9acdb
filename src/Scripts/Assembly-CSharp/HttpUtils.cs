using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public static class HttpUtils
{
    private const byte Hyphen = 45;

    private static readonly byte[] Crlf = new byte[2] { 13, 10 };

    public static int GetStatusCode(WWW www)
    {
        Dictionary<string, string> responseHeaders = www.responseHeaders;
        if (responseHeaders == null)
        {
            return 0;
        }
        string value;
        if (!responseHeaders.TryGetValue("STATUS", out value))
        {
            return 0;
        }
        if (string.IsNullOrEmpty(value))
        {
            return 0;
        }
        if (!value.StartsWith("HTTP/"))
        {
            return 0;
        }
        int num = value.IndexOf(' ');
        if (num == -1)
        {
            return 0;
        }
        int num2 = value.IndexOf(' ', num + 1);
        if (num2 == -1)
        {
            return 0;
        }
        string text = value.Substring(num + 1, num2 - num - 1);
        int result = 0;
        if (!int.TryParse(text, out result))
        {
            return 0;
        }
        return result;
    }

    public static UnityWebRequest PostFile(string url, string filePath, string fieldName, string serverFilename, string contentType)
    {
        byte[] array = UnityWebRequest.GenerateBoundary();
        byte[] boundaryDelimeter = GetBoundaryDelimeter(array, false);
        byte[] boundaryDelimeter2 = GetBoundaryDelimeter(array, true);
        List<byte[]> obj = new List<byte[]>
        {
            boundaryDelimeter,
            Encoding.UTF8.GetBytes($"Content-Disposition: form-data; name=\"{fieldName}\"; filename=\"{serverFilename}\"\r\n"),
            Encoding.UTF8.GetBytes($"Content-Type: {contentType}\r\n"),
            Crlf,
            File.ReadAllBytes(filePath),
            boundaryDelimeter2
        };
        List<byte[]> list = obj;
        byte[] array2 = new byte[list.Sum((byte[] b) => b.Length)];
        int num = 0;
        for (int i = 0; i < list.Count; i++)
        {
            byte[] array3 = list[i];
            Buffer.BlockCopy(array3, 0, array2, num, array3.Length);
            num += array3.Length;
        }
        UnityWebRequest request = new UnityWebRequest(url, "POST");
        request.SetRequestHeader("Content-Type", "multipart/form-data; boundary=\"" + Encoding.ASCII.GetString(array) + '"');
        request.uploadHandler = new UploadHandlerRaw(array2);
        request.useHttpContinue = false;
        return request;
    }

    private static byte[] GetBoundaryDelimeter(byte[] boundary, bool isLast)
    {
        byte[] array = new byte[boundary.Length + (isLast ? 6 : 4)];
        int num = 0;
        if (isLast)
        {
            Buffer.BlockCopy(Crlf, 0, array, num, Crlf.Length);
            num += Crlf.Length;
        }
        array[num++] = 45;
        array[num++] = 45;
        Buffer.BlockCopy(boundary, 0, array, num, boundary.Length);
        num += boundary.Length;
        if (!isLast)
        {
            Buffer.BlockCopy(Crlf, 0, array, num, Crlf.Length);
            num += Crlf.Length;
        }
        else
        {
            array[num++] = 45;
            array[num++] = 45;
        }
        return array;
    }
}
