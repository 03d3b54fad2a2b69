// Stand-in for the shop gateway's cloud, which is not rebuilt: the HTTP API (used by the gateway as
// its HTTP proxy on 127.0.0.1:8080, so requests come with absolute URLs and are routed on the path)
// and the IoT MQTT hub (an MQTTnet broker on 127.0.0.1:1884 that answers requests published on
// /{productKey}/{deviceName}/user/fromDev on {productKey}/{deviceName}/user/toDev, GBK encoded).
// Store data comes from store.json beside the program; device list changes stay in memory.
// Start: dotnet run --project stubs/cloud -- --version 9.9.9.9 (the version /update.xml offers,
// default 0.0.0.0 so no update).
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using MQTTnet;
using MQTTnet.Server;

const string secretKey = "YOUR_SECRET_KEY";
const string host = "http://testapi.cloudservice.example";

var builder = WebApplication.CreateBuilder(args);
string version = builder.Configuration["version"] ?? "0.0.0.0";
builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, 8080));
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();

JsonSerializerOptions json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
JsonNode store = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "store.json")));
JsonArray devices = store["devices"].AsArray();
byte[] qr = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "qr.png"));
Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
Encoding gbk = Encoding.GetEncoding("GBK");

app.MapPost("/api/middleware/{api}", async (HttpContext ctx, string api) =>
{
    string path = ctx.Request.Path;
    string sign = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes($"secretKey={secretKey}&timestamp={ctx.Request.Headers["timestamp"]}&url={path}")));
    JsonNode body = null;
    try
    {
        body = await JsonNode.ParseAsync(ctx.Request.Body);
    }
    catch (JsonException)
    {
    }
    Console.WriteLine($"HTTP {path} <- {body?.ToJsonString(json)}");
    JsonObject answer;
    if (ctx.Request.Headers["sign"] != sign)
    {
        answer = Fail("签名错误");
    }
    else if (body == null)
    {
        answer = Fail("参数错误");
    }
    else
    {
        lock (store)
        {
            answer = Handle(api, body);
        }
    }
    string text = answer.ToJsonString(json);
    Console.WriteLine($"HTTP {path} -> {text}");
    return Results.Text(text, "application/json; charset=utf-8");
});
app.MapGet("/qr.png", () => Results.Bytes(qr, "image/png"));
app.MapGet("/update.xml", () => Results.Text($"<item><version>{version}</version><url>{host}/download</url></item>", "application/xml"));

var mqttOptions = new MqttServerOptionsBuilder()
    .WithDefaultEndpoint()
    .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback)
    .WithDefaultEndpointBoundIPV6Address(IPAddress.None)
    .WithDefaultEndpointPort(1884)
    .Build();
MqttServer mqtt = new MqttServerFactory().CreateMqttServer(mqttOptions);
mqtt.ValidatingConnectionAsync += e =>
{
    // Any credentials are accepted; an MQTT 5 client that sends no id gets one assigned.
    if (string.IsNullOrEmpty(e.ClientId))
    {
        e.AssignedClientIdentifier = "client-" + Guid.NewGuid().ToString("N");
    }
    return Task.CompletedTask;
};
mqtt.InterceptingPublishAsync += async e =>
{
    string[] parts = e.ApplicationMessage.Topic.Split('/');
    if (parts.Length != 5 || parts[0] != "" || parts[3] != "user" || parts[4] != "fromDev")
    {
        return;
    }
    string text = e.ApplicationMessage.ConvertPayloadToString();
    Console.WriteLine($"MQTT {e.ApplicationMessage.Topic} <- {text}");
    JsonObject answer;
    try
    {
        lock (store)
        {
            answer = Answer(JsonNode.Parse(text));
        }
    }
    catch (Exception ex)
    {
        Console.WriteLine("MQTT bad request: " + ex.Message);
        return;
    }
    if (answer == null)
    {
        return;
    }
    string topic = parts[1] + "/" + parts[2] + "/user/toDev";
    string reply = answer.ToJsonString(json);
    Console.WriteLine($"MQTT {topic} -> {reply}");
    var message = new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(gbk.GetBytes(reply)).Build();
    await mqtt.InjectApplicationMessage(new InjectedMqttApplicationMessage(message) { SenderClientId = "cloud" });
};

await mqtt.StartAsync();
Console.WriteLine($"cloud: HTTP proxy on 127.0.0.1:8080, MQTT on 127.0.0.1:1884, update version {version}");
await app.RunAsync();
await mqtt.StopAsync();

JsonObject Ok(JsonNode data)
{
    return new JsonObject { ["errCode"] = "0", ["errMsg"] = "操作成功", ["data"] = data };
}

JsonObject Fail(string msg)
{
    return new JsonObject { ["errCode"] = "1", ["errMsg"] = msg };
}

JsonObject Handle(string api, JsonNode body)
{
    string storeId = body["storeId"]?.ToString() ?? "";
    JsonNode s = store["store"];
    switch (api)
    {
        case "binding":
            if (storeId.Length < 10)
            {
                return Fail("门店编号错误");
            }
            return Ok(new JsonObject
            {
                ["productKey"] = s["productKey"].DeepClone(),
                ["deviceName"] = "EEEE" + storeId[^8..],
                ["deviceSecret"] = s["deviceSecret"].DeepClone(),
                ["storeName"] = s["storeName"].DeepClone(),
                ["nickname"] = s["nickname"].DeepClone()
            });
        case "getAgentInfo":
            return Ok(new JsonObject
            {
                ["agentName"] = store["dealer"]["agentName"].DeepClone(),
                ["agentPhone"] = store["dealer"]["agentPhone"].DeepClone(),
                ["qrCode"] = host + "/qr.png"
            });
        case "getMacDeviceList":
            return Ok(devices.DeepClone());
        case "addDevice":
            string code = body["deviceCode"]?.ToString() ?? "";
            if (code == "")
            {
                return Fail("设备编号不能为空");
            }
            if (devices.Any(d => d["deviceCode"]?.ToString() == code))
            {
                return Fail("设备已存在");
            }
            devices.Add(new JsonObject { ["deviceCode"] = code, ["roomName"] = body["roomName"]?.ToString() ?? "" });
            return Ok(devices.DeepClone());
        case "registerDevice":
            if (body["devices"] is not JsonArray list)
            {
                return Fail("设备列表错误");
            }
            devices.Clear();
            foreach (JsonNode d in list)
            {
                devices.Add(new JsonObject { ["deviceCode"] = d?["deviceCode"]?.ToString() ?? "", ["roomName"] = d?["roomName"]?.ToString() ?? "" });
            }
            return Ok(devices.DeepClone());
    }
    return Fail("接口不存在");
}

JsonObject Answer(JsonNode request)
{
    JsonNode zkb = request["data"]?["zkb_data"];
    string c = zkb?["c"]?.ToString() ?? "";
    string icd = zkb?["icd"]?.ToString() ?? "";
    if (c == "IP")
    {
        return null;
    }
    JsonNode serviceData = c switch
    {
        "A!" => List(store["services"]["groups"]),
        "BG" => List(store["goods"]["groups"]),
        "IF" => List(store["calls"]["groups"]),
        "AZ" => List(store["services"]["items"][icd]),
        "BA" => List(store["goods"]["items"][icd]),
        "I!" => List(store["calls"]["items"][icd]),
        _ => new JsonObject { ["errCode"] = "0", ["errMsg"] = "操作成功" }
    };
    return new JsonObject
    {
        ["da"] = request["ma"]?.DeepClone(),
        ["data"] = new JsonObject { ["command"] = c, ["zkb_data"] = zkb?.DeepClone(), ["service_data"] = serviceData }
    };
}

JsonObject List(JsonNode list)
{
    return new JsonObject { ["data"] = new JsonObject { ["list"] = list?.DeepClone() ?? new JsonArray() } };
}
