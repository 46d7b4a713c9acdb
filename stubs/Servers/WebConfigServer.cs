// Stand-in for the web config server (config.example, testcfg.example): serves the shipped config, plain at /dat, else gzipped and crypted as the game's CryptStream reads it.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;

public static class WebConfigServer
{
    private const uint XorKey = 60689136;

    public static void Start(int port)
    {
        Http.Serve("webconfig", port, Answer);
    }

    private static HttpReply Answer(HttpListenerRequest request, byte[] body)
    {
        string path = ConfigPath();
        if (path == null)
            return HttpReply.Text(404, "{\"message\":\"no config\"}");
        byte[] json = File.ReadAllBytes(path);
        if (request.Url.AbsolutePath == "/dat")
            return new HttpReply { Body = json };
        if (!request.Url.AbsolutePath.EndsWith(".cfg"))
            return HttpReply.Text(404, "{\"message\":\"not found\"}");
        return new HttpReply { ContentType = "application/octet-stream", Body = Crypt(Gzip(json)) };
    }

    // GAME_WEBCONFIG_FILE names the config; if it isn't there, any primarydata.* beside it.
    private static string ConfigPath()
    {
        string file = Path.GetFullPath(ServersProgram.Setting("GAME_WEBCONFIG_FILE", "src/Assets/Resources/primarydata.json"));
        if (File.Exists(file))
            return file;
        string dir = Path.GetDirectoryName(file);
        string[] others = Directory.Exists(dir) ? Directory.GetFiles(dir, "primarydata.*") : new string[0];
        Array.Sort(others);
        return others.Length > 0 ? others[0] : null;
    }

    private static byte[] Gzip(byte[] data)
    {
        var memory = new MemoryStream();
        using (var gzip = new GZipStream(memory, CompressionLevel.Optimal, true))
            gzip.Write(data, 0, data.Length);
        return memory.ToArray();
    }

    // Each byte plus 200 plus its position, xor the key's byte for that position (the key's bytes low first).
    private static byte[] Crypt(byte[] data)
    {
        var result = new byte[data.Length];
        for (int position = 0; position < data.Length; position++)
        {
            byte key = (byte)(XorKey >> (8 * (position % 4)));
            result[position] = (byte)((byte)(data[position] + 200 + position) ^ key);
        }
        return result;
    }
}
