/*
 * Provides HTTP helpers: reading the numeric status from a WWW response's status line, and
 * building a multipart/form-data POST request that uploads one file. PostFile lays out the body as
 * an ordered list of byte arrays: the opening delimiter, the part headers, a blank line, the file
 * bytes and the closing delimiter. It then joins them into one buffer that is given to a raw
 * upload handler. GetBoundaryDelimeter builds both delimiters from the same generated boundary.
 */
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

    /// <summary>
    /// Returns 0 when the headers, the STATUS entry or a well-formed "HTTP/" line is absent. For
    /// example, "HTTP/1.1 404 Not Found" yields 404.
    /// </summary>
    public static int GetStatusCode(WWW www)
    {
        Dictionary<string, string> responseHeaders = www.responseHeaders;
        if (responseHeaders == null)
        {
            return 0;
        }
        string statusLine;
        if (!responseHeaders.TryGetValue("STATUS", out statusLine))
        {
            return 0;
        }
        if (string.IsNullOrEmpty(statusLine))
        {
            return 0;
        }
        if (!statusLine.StartsWith("HTTP/"))
        {
            return 0;
        }
        int firstSpace = statusLine.IndexOf(' ');
        if (firstSpace == -1)
        {
            return 0;
        }
        // A status line with no reason phrase, such as "HTTP/1.1 200", has no second space and
        // yields 0.
        int secondSpace = statusLine.IndexOf(' ', firstSpace + 1);
        if (secondSpace == -1)
        {
            return 0;
        }
        string statusCode = statusLine.Substring(firstSpace + 1, secondSpace - firstSpace - 1);
        int result = 0;
        if (!int.TryParse(statusCode, out result))
        {
            return 0;
        }
        return result;
    }

    public static UnityWebRequest PostFile(string url, string filePath, string fieldName, string serverFilename, string contentType)
    {
        byte[] boundary = UnityWebRequest.GenerateBoundary();
        byte[] boundaryDelimeter = GetBoundaryDelimeter(boundary, false);
        byte[] lastBoundaryDelimeter = GetBoundaryDelimeter(boundary, true);
        List<byte[]> parts = new List<byte[]>
        {
            boundaryDelimeter,
            Encoding.UTF8.GetBytes($"Content-Disposition: form-data; name=\"{fieldName}\"; filename=\"{serverFilename}\"\r\n"),
            Encoding.UTF8.GetBytes($"Content-Type: {contentType}\r\n"),
            Crlf,
            File.ReadAllBytes(filePath),
            lastBoundaryDelimeter
        };
        // The total size is computed first, so each part is copied exactly once into the body.
        byte[] body = new byte[parts.Sum((byte[] b) => b.Length)];
        int offset = 0;
        for (int i = 0; i < parts.Count; i++)
        {
            byte[] part = parts[i];
            Buffer.BlockCopy(part, 0, body, offset, part.Length);
            offset += part.Length;
        }
        UnityWebRequest request = new UnityWebRequest(url, "POST");
        // The header carries the bare boundary, while the delimiters in the body prefix it with
        // two hyphens.
        request.SetRequestHeader("Content-Type", "multipart/form-data; boundary=\"" + Encoding.ASCII.GetString(boundary) + '"');
        request.uploadHandler = new UploadHandlerRaw(body);
        // Disables the Expect: 100-continue handshake, so the body is sent straight away.
        request.useHttpContinue = false;
        return request;
    }

    private static byte[] GetBoundaryDelimeter(byte[] boundary, bool isLast)
    {
        // Opening form: "--" + boundary + CRLF (4 extra bytes). Closing form: CRLF + "--" +
        // boundary + "--" (6 extra bytes).
        byte[] delimeter = new byte[boundary.Length + (isLast ? 6 : 4)];
        int offset = 0;
        if (isLast)
        {
            // The leading CRLF of the closing delimiter ends the file data, which has no line
            // break of its own.
            Buffer.BlockCopy(Crlf, 0, delimeter, offset, Crlf.Length);
            offset += Crlf.Length;
        }
        delimeter[offset++] = Hyphen;
        delimeter[offset++] = Hyphen;
        Buffer.BlockCopy(boundary, 0, delimeter, offset, boundary.Length);
        offset += boundary.Length;
        if (!isLast)
        {
            Buffer.BlockCopy(Crlf, 0, delimeter, offset, Crlf.Length);
            offset += Crlf.Length;
        }
        else
        {
            delimeter[offset++] = Hyphen;
            delimeter[offset++] = Hyphen;
        }
        return delimeter;
    }
}
