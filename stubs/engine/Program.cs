// Stand-in for llama.cpp's llama-server.exe, the local inference engine. It answers GET /health
// and POST /v1/chat/completions with the JSON-decoded document of the last user message, cut at
// max_tokens (counted as one token per UTF-8 byte, a byte-level tokenizer's worst case) with
// finish_reason "length". Options: --host, --port; the others (-m, -c, -ngl) are accepted and ignored.
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

string host = "127.0.0.1", port = "8080";
for (int i = 0; i + 1 < args.Length; i++)
{
    if (args[i] == "--host") host = args[i + 1];
    if (args[i] == "--port") port = args[i + 1];
}
var json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
using var listener = new HttpListener();
listener.Prefixes.Add($"http://{host}:{port}/");
listener.Start();
while (true)
{
    HttpListenerContext context = listener.GetContext();
    string answer;
    if (context.Request.Url.AbsolutePath == "/health") answer = "{\"status\":\"ok\"}";
    else if (context.Request.Url.AbsolutePath == "/v1/chat/completions" && context.Request.HttpMethod == "POST")
    {
        using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
        var request = (Dictionary<string, object>)json.DeserializeObject(reader.ReadToEnd());
        string content = ((object[])request["messages"]).Cast<Dictionary<string, object>>().Last(message => (string)message["role"] == "user")["content"] as string ?? "";
        string document;
        try { document = json.Deserialize<string>(content) ?? content; }
        catch (ArgumentException) { document = content; }
        int limit = request.TryGetValue("max_tokens", out object? max) ? Convert.ToInt32(max) : int.MaxValue;
        // Cuts at the last whole character that fits the byte budget.
        int length = 0, bytes = 0;
        while (length < document.Length)
        {
            int step = char.IsSurrogatePair(document, length) ? 2 : 1;
            bytes += Encoding.UTF8.GetByteCount(document.ToCharArray(length, step));
            if (bytes > limit) break;
            length += step;
        }
        answer = json.Serialize(new Dictionary<string, object>
        {
            ["choices"] = new[] { new Dictionary<string, object>
            {
                ["index"] = 0,
                ["message"] = new Dictionary<string, object> { ["role"] = "assistant", ["content"] = document[..length] },
                ["finish_reason"] = length < document.Length ? "length" : "stop"
            } }
        });
    }
    else { context.Response.StatusCode = 404; answer = "{}"; }
    byte[] body = Encoding.UTF8.GetBytes(answer);
    context.Response.ContentType = "application/json";
    context.Response.ContentLength64 = body.Length;
    context.Response.OutputStream.Write(body, 0, body.Length);
    context.Response.Close();
}
