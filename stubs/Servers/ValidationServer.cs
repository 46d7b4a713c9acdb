// Stand-in for the purchase receipt validation servers (iap-validation.example for Android, v2.torralio.example for iOS): reachable, but no purchase is ever confirmed.
using System.Net;
using System.Text.Json;

public static class ValidationServer
{
    public static void Start(int port)
    {
        Http.Serve("validation", port, Answer);
    }

    private static HttpReply Answer(HttpListenerRequest request, byte[] body)
    {
        if (request.HttpMethod == "GET")
            return HttpReply.Text(200, "ok", "text/plain");    // iOS reachability
        if (request.Url.AbsolutePath.EndsWith("/prilevio"))
            return HttpReply.Text(200, "{\"status\":21003}");  // iOS: receipt could not be authenticated
        // Android: {bundle, product, token, salt}; product "check" asks whether the server is reachable.
        JsonElement post = JsonDocument.Parse(body).RootElement;
        if (post.TryGetProperty("product", out JsonElement product) && product.GetString() == "check")
            return HttpReply.Text(200, "{}");
        return HttpReply.Text(200, "{\"validationKey\":\"\"}"); // no store to confirm the token with: not valid
    }
}
