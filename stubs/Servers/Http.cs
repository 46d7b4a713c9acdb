// Stand-in helper for the outside HTTP servers: one small HttpListener a server, each request answered by its handler.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

public class HttpReply
{
    public int Code = 200;
    public string ContentType = "application/json";
    public byte[] Body = new byte[0];

    public static HttpReply Text(int code, string text, string contentType = "application/json")
    {
        return new HttpReply { Code = code, ContentType = contentType, Body = Encoding.UTF8.GetBytes(text) };
    }
}

public static class Http
{
    public static void Serve(string name, int port, Func<HttpListenerRequest, byte[], HttpReply> handler)
    {
        var listener = new HttpListener();
        string prefix = string.Format("http://{0}:{1}/", ServersProgram.Host, port);
        listener.Prefixes.Add(prefix);
        listener.Start();
        Console.WriteLine("{0}: {1}", name, prefix);
        Task.Run(async () =>
        {
            while (true)
            {
                HttpListenerContext context = await listener.GetContextAsync();
                _ = Task.Run(() => Answer(name, context, handler));
            }
        });
    }

    private static void Answer(string name, HttpListenerContext context, Func<HttpListenerRequest, byte[], HttpReply> handler)
    {
        HttpReply reply;
        try
        {
            var body = new MemoryStream();
            context.Request.InputStream.CopyTo(body);
            reply = handler(context.Request, body.ToArray());
        }
        catch (Exception e)
        {
            reply = HttpReply.Text(500, "{\"message\":\"" + e.GetType().Name + "\"}");
        }
        Console.WriteLine("{0}: {1} {2} -> {3}", name, context.Request.HttpMethod, context.Request.Url.AbsolutePath, reply.Code);
        context.Response.StatusCode = reply.Code;
        context.Response.ContentType = reply.ContentType;
        context.Response.ContentLength64 = reply.Body.Length;
        context.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
        context.Response.Close();
    }
}
