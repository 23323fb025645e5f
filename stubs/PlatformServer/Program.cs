// A stand-in of the tendering platform's HTTP services that the FennoLix library calls: it keeps
// what it is sent in memory and serves seed data from seed.json. Start with --urls.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping);
var app = builder.Build();

var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
var user = seed["user"];
var signs = new ConcurrentDictionary<string, bool>();
var codes = new ConcurrentDictionary<string, string>();
var tokens = new ConcurrentDictionary<string, string>();
var files = new ConcurrentDictionary<long, (string name, byte[] bytes)>();
var docs = new ConcurrentDictionary<string, JsonNode>();
var temps = new ConcurrentDictionary<long, JsonObject>();
long nextId = 1000;
using var rsa = RSA.Create(2048);
var cert = new CertificateRequest("CN=Platform Stand-in CA", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
    .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));

IResult R(object data, bool ok = true, string msg = "", int status = 200) => Results.Json(new { success = ok, msg, data = data ?? "" }, statusCode: status);
IResult Fail(string msg, int status = 200) => R("", false, msg, status);
JsonNode[] List(string name) => seed[name].AsArray().ToArray();
string Q(HttpRequest r, string key) => r.Query[key].ToString();
// A record fits when each given, non-empty value equals the record's value of the same key.
bool Fit(JsonNode rec, IEnumerable<KeyValuePair<string, string>> wanted) =>
    wanted.All(p => p.Value == "" || rec[p.Key] is null || rec[p.Key].ToString() == p.Value);
IEnumerable<KeyValuePair<string, string>> Pairs(IEnumerable<KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues>> q) =>
    q.Select(p => KeyValuePair.Create(p.Key, p.Value.ToString()));
object Page(IEnumerable<JsonNode> all, HttpRequest r)
{
    var items = all.ToArray();
    int current = int.TryParse(Q(r, "current"), out var c) && c > 0 ? c : 1;
    int size = int.TryParse(Q(r, "size"), out var s) && s > 0 ? s : items.Length;
    return new { total = items.Length, list = items.Skip((current - 1) * size).Take(size).ToArray() };
}
// True when signed is a base64 PKCS#7 signature, attached or detached, whose content is source.
bool Verify(string signed, string source)
{
    try
    {
        var content = Encoding.UTF8.GetBytes(source ?? "");
        var cms = new SignedCms();
        cms.Decode(Convert.FromBase64String(signed));
        if (cms.ContentInfo.Content.Length == 0)
        {
            cms = new SignedCms(new ContentInfo(content), true);
            cms.Decode(Convert.FromBase64String(signed));
        }
        cms.CheckSignature(true);
        return cms.ContentInfo.Content.SequenceEqual(content);
    }
    catch (Exception) { return false; }
}
string Login(string username)
{
    var token = Guid.NewGuid().ToString("N");
    tokens[token] = username;
    return token;
}

app.MapGet("/pm/TcClientVersionController/get", (HttpRequest r) =>
{
    Version.TryParse(Q(r, "version"), out var mine);
    var newest = List("versions").Where(v => v["clientType"].ToString() == Q(r, "clientType"))
        .OrderByDescending(v => Version.Parse(v["version"].ToString())).FirstOrDefault();
    return R(newest == null || mine >= Version.Parse(newest["version"].ToString()) ? "" : newest);
});
app.MapGet("/sys/ca/getsign", () =>
{
    var text = Convert.ToBase64String(RandomNumberGenerator.GetBytes(24));
    signs[text] = true;
    return R(text);
});
app.MapPost("/auth/login/ca", async (HttpRequest r) =>
{
    var body = await JsonNode.ParseAsync(r.Body);
    string signed = body?["signed"]?.ToString(), source = body?["source"]?.ToString() ?? "";
    if (!signs.TryRemove(source, out _)) return Fail("The text to sign is unknown or used; get a new one");
    if (!Verify(signed, source)) return Fail("The signature does not verify");
    return R(new { token = Login(user["username"].ToString()) });
});
app.MapGet("/auth/code/image", () =>
{
    var code = new string(Enumerable.Range(0, 4).Select(_ => "ABCDEFGHJKLMNPQRSTUVWXYZ23456789"[RandomNumberGenerator.GetInt32(32)]).ToArray());
    var identity = Guid.NewGuid().ToString("N");
    codes[identity] = code;
    var svg = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"100\" height=\"40\"><rect width=\"100\" height=\"40\" fill=\"#eee\"/>"
        + "<text x=\"14\" y=\"28\" font-family=\"monospace\" font-size=\"24\">" + code + "</text></svg>";
    return R(new { identity, image = Convert.ToBase64String(Encoding.UTF8.GetBytes(svg)) });
});
app.MapPost("/auth/login", (HttpRequest r) =>
{
    if (!codes.TryRemove(Q(r, "identity_code"), out var code) || !string.Equals(code, Q(r, "imageCode"), StringComparison.OrdinalIgnoreCase))
        return Fail("The captcha code is wrong or expired");
    if (Q(r, "username") != user["username"].ToString() || Q(r, "password") != user["password"].ToString())
        return Fail("The user name or password is wrong");
    return R(new { token = Login(Q(r, "username")) });
});

var api = app.MapGroup("").AddEndpointFilter(async (ctx, next) =>
    tokens.ContainsKey(ctx.HttpContext.Request.Headers.Authorization.ToString()) ? await next(ctx) : Fail("Not signed in: the token is missing or not valid", 401));

api.MapGet("/sys/user/getCurrentUser", () =>
{
    var u = user.DeepClone().AsObject();
    u.Remove("password");
    return R(new { user = u });
});
api.MapGet("/pm/BidSectionController/client/page", (HttpRequest r) =>
    R(Page(List("sections").Where(s => (Q(r, "bidSectionCode") == "" || s["bidSectionCode"].ToString() == Q(r, "bidSectionCode"))
        && s["bidSectionName"].ToString().Contains(Q(r, "bidSectionName"))), r)));
api.MapGet("/pm/BidSectionController/client/get", (HttpRequest r) =>
{
    var s = List("sections").FirstOrDefault(x => x["id"].ToString() == Q(r, "id"));
    return s == null ? Fail("No section has this id") : R(s);
});
api.MapGet("/pm/TcBidTempinfoController/enterpriseTempinfos/page", (HttpRequest r) =>
    R(Page(List("templates").Where(t => Fit(t, Pairs(r.Query).Where(p => p.Key != "current" && p.Key != "size"))), r)));
api.MapGet("/pm/TemplateController/getAllAndValue", (HttpRequest r) =>
    seed["terms"][Q(r, "bidSectionId")] is { } terms ? R(terms) : Fail("No terms for this section"));
api.MapGet("/bidding/DocController/findDocStatus", (HttpRequest r) =>
    R(docs.ContainsKey(Q(r, "bidSectionId") + "/" + Q(r, "examType")) ? 1 : 0));
api.MapPatch("/bidding/DocController/clientUpload", async (HttpRequest r) =>
{
    var body = await JsonNode.ParseAsync(r.Body);
    if (!long.TryParse(body?["projectAttachmentFile"]?["fileId"]?.ToString(), out var fileId) || !files.ContainsKey(fileId))
        return Fail("The document's file was not uploaded");
    docs[body["bidSectionId"] + "/" + body["examType"]] = body;
    return R("");
});
api.MapPost("/pm/CheckTypeInfoController/getCheckTypeInfo", async (HttpRequest r) =>
{
    var wanted = Pairs(await r.ReadFormAsync()).ToArray();
    return R(new { checkTypeItems = List("checkTypeItems").Where(i => Fit(i, wanted)).ToArray(), variables = List("variables").Where(v => Fit(v, wanted)).ToArray() });
});
api.MapGet("/review/ReviewController/findCalculatec", (HttpRequest r) => R(List("calculates").Where(c => Fit(c, Pairs(r.Query))).ToArray()));
api.MapGet("/review/ReviewController/getCalculateVariable", (HttpRequest r) => R(List("calculateVariables").Where(c => Fit(c, Pairs(r.Query))).ToArray()));
api.MapPost("/oss/api/putfile", async (HttpRequest r) =>
{
    var file = (await r.ReadFormAsync()).Files["file"];
    if (file == null) return Fail("No file was sent");
    using var ms = new MemoryStream();
    await file.CopyToAsync(ms);
    var id = Interlocked.Increment(ref nextId);
    files[id] = (file.FileName, ms.ToArray());
    return R(new { fileId = id, fileName = file.FileName, size = ms.Length });
});
api.MapGet("/oss/api/download/{fileId}", (string fileId) =>
    long.TryParse(fileId, out var id) && files.TryGetValue(id, out var f)
        ? Results.File(f.bytes, "application/octet-stream", f.name)
        : Fail("No file has this id", 404));
api.MapGet("/sys/ca/getSealInfo", () => R(seed["seal"]));
api.MapPost("/sys/ca/signPdfHash", async (HttpRequest r) =>
{
    var cms = new SignedCms(new ContentInfo(Encoding.UTF8.GetBytes((await r.ReadFormAsync())["pdfSealHash"].ToString())));
    cms.ComputeSignature(new CmsSigner(cert));
    return R(new { signedBeans = new[] { new { pkcs7 = Convert.ToBase64String(cms.Encode()) } } });
});
api.MapPost("/auth/auxiliary/ca/verify", async (HttpRequest r) =>
{
    var f = await r.ReadFormAsync();
    return Verify(f["signed"].ToString(), f["source"].ToString()) ? R("") : Fail("The signature does not verify");
});

// Templates: the client's form fields are kept as they are, under a new numeric id.
void Merge(JsonObject t, IFormCollection f)
{
    foreach (var p in f.Where(p => p.Key != "id")) t[p.Key] = p.Value.ToString();
}
api.MapPost("/pm/TcBidTempinfoController/save", async (HttpRequest r) =>
{
    var id = Interlocked.Increment(ref nextId);
    var t = new JsonObject { ["id"] = id, ["status"] = "", ["isWin"] = "0" };
    Merge(t, await r.ReadFormAsync());
    temps[id] = t;
    return R(new { id });
});
api.MapPut("/pm/TcBidTempinfoController/save", async (HttpRequest r) =>
{
    if (!long.TryParse(Q(r, "id"), out var id) || !temps.TryGetValue(id, out var t)) return Fail("No template has this id");
    Merge(t, await r.ReadFormAsync());
    return R("");
});
api.MapDelete("/pm/TcBidTempinfoController/delete/{id}", (string id) =>
    long.TryParse(id, out var n) && temps.TryRemove(n, out _) ? R("") : Fail("No template has this id"));
api.MapPut("/pm/TcBidTempinfoController/updataTcBidTemp", async (HttpRequest r) =>
{
    if (!long.TryParse((await r.ReadFormAsync())["id"].ToString(), out var id) || !temps.TryGetValue(id, out var t)) return Fail("No template has this id");
    t["isWin"] = "1";
    return R("");
});
api.MapGet("/pm/TcBidTempinfoController/page", (HttpRequest r) => R(Page(temps.OrderBy(t => t.Key).Select(t => (JsonNode)t.Value), r)));
api.MapGet("/pm/TemplateController/getAll", (HttpRequest r) => R(List("templateVariables").Where(v => Fit(v, Pairs(r.Query))).ToArray()));

app.Run();
