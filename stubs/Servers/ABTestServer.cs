// Stand-in for the A/B test config server (api.example/.../ab-config): puts every player in no test group (empty url and name).
using System.Net;

public static class ABTestServer
{
    public static void Start(int port)
    {
        Http.Serve("abtest", port, (request, body) => HttpReply.Text(200, "{\"url\":\"\",\"name\":\"\"}"));
    }
}
