// Stand-in for the log upload server (internal.torralio.example/upload_log_file): takes the multipart file and stores it.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

public static class LogUploadServer
{
    public static void Start(int port)
    {
        Http.Serve("logs", port, Answer);
    }

    private static HttpReply Answer(HttpListenerRequest request, byte[] body)
    {
        Match boundary = Regex.Match(request.ContentType ?? "", "boundary=\"?([^\";]+)\"?");
        if (request.HttpMethod != "POST" || !boundary.Success)
            return HttpReply.Text(400, "{\"message\":\"multipart file expected\"}");
        // Latin-1 keeps one char a byte, so positions in the text are positions in the body.
        string text = Encoding.Latin1.GetString(body);
        string delimiter = "--" + boundary.Groups[1].Value;
        int partStart = text.IndexOf(delimiter);
        int headersEnd = partStart < 0 ? -1 : text.IndexOf("\r\n\r\n", partStart);
        int partEnd = headersEnd < 0 ? -1 : text.IndexOf("\r\n" + delimiter, headersEnd);
        if (partEnd < 0)
            return HttpReply.Text(400, "{\"message\":\"no file part\"}");
        Match filename = Regex.Match(text.Substring(partStart, headersEnd - partStart), "filename=\"([^\"]*)\"");
        string name = filename.Success ? Path.GetFileName(filename.Groups[1].Value) : "upload";
        string dir = ServersProgram.Setting("GAME_LOG_UPLOAD_DIR", Path.Combine(Path.GetTempPath(), "game-log-uploads"));
        Directory.CreateDirectory(dir);
        string path = Path.Combine(dir, DateTime.UtcNow.Ticks + "-" + name);
        int dataStart = headersEnd + 4;
        File.WriteAllBytes(path, body.AsSpan(dataStart, partEnd - dataStart).ToArray());
        Console.WriteLine("logs: stored {0}", path);
        return HttpReply.Text(200, "{}");
    }
}
