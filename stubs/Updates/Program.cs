// Stand-in for the update server https://updates.example that the app asks for its latest release
// (Helpers/AppDeviceInfo.GetLatestImsVersion) and downloads the APK from (Droid ShowNote.Download),
// as described in PROTOCOL.md:
//   POST /api/app.php  form token=..., app_id=AND_<package>
//        -> 200 application/json {"version","build"(int),"os","date","mandatory_upd"("1"/"0"),"message_upd","url_upd"}
//   GET  /it.obteren.galvatia.apk -> the APK file (a placeholder)
// It listens with HTTPS on 127.0.0.1:443 with the certificate cert/updates.example.pem + .key that
// trust-cert.sh makes and puts in this machine's CA store (the app's certificate checks stay on).
// The data file is read again on every request, so a test may rewrite it while the server runs.
// Every request is logged to stdout, one line each.
//
// Settings (command-line argument, else environment variable, else default):
//   --data FILE   UPDATES_DATA   latest.json beside the project (or beside the program)
//   --apk FILE    UPDATES_APK    it.obteren.galvatia.apk beside the project (or beside the program)
//   --cert-dir D  UPDATES_CERT   cert/ beside the project (updates.example.pem, updates.example.key)
//   --port N      UPDATES_PORT   443 (another port is for debugging only: the app always calls :443)
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Updates;

var settings = Settings.FromArgs(args);
if (settings == null)
{
    Console.Error.WriteLine("usage: Updates [--data FILE] [--apk FILE] [--cert-dir DIR] [--port N]");
    return 2;
}

try
{
    LatestRelease.Load(settings.DataFile);   // fail at start, not at the first request, on a bad file
}
catch (Exception ex)
{
    Console.Error.WriteLine($"Updates: cannot use data file {settings.DataFile}: {ex.Message}");
    return 1;
}
if (!File.Exists(settings.ApkFile))
{
    Console.Error.WriteLine($"Updates: APK file {settings.ApkFile} not found");
    return 1;
}

X509Certificate2 certificate;
string pem = Path.Combine(settings.CertDir, "updates.example.pem");
string key = Path.Combine(settings.CertDir, "updates.example.key");
try
{
    // Kestrel on Linux wants a certificate whose key is not ephemeral: go through PKCS#12.
    using var fromPem = X509Certificate2.CreateFromPemFile(pem, key);
    certificate = X509CertificateLoader.LoadPkcs12(fromPem.Export(X509ContentType.Pkcs12), null);
}
catch (Exception ex)
{
    Console.Error.WriteLine($"Updates: cannot load {pem} / {key} ({ex.Message}); run stubs/Updates/trust-cert.sh as root first");
    return 1;
}

var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
builder.Logging.ClearProviders();
builder.Logging.AddSimpleConsole().SetMinimumLevel(LogLevel.Warning);
builder.Logging.AddFilter("Microsoft.Extensions.Hosting", LogLevel.None); // a failed bind is reported below, in one line
builder.WebHost.ConfigureKestrel(k =>
{
    k.AddServerHeader = false;
    k.Listen(IPAddress.Loopback, settings.Port, l => l.UseHttps(certificate));
});
var app = builder.Build();

var logLock = new object();
app.Run(async ctx =>
{
    string note = "";
    try
    {
        note = await Handle(ctx);
    }
    catch (Exception ex)
    {
        note = "error: " + ex.Message;
        if (!ctx.Response.HasStarted)
        {
            ctx.Response.Clear();
            await Json(ctx, 500, new JsonObject { ["error"] = ex.Message });
        }
    }
    lock (logLock)
        Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString} -> {ctx.Response.StatusCode}{(note.Length > 0 ? " " + note : "")}");
});

try
{
    await app.StartAsync();
}
catch (Exception ex)
{
    Console.Error.WriteLine($"Updates: cannot listen on 127.0.0.1:{settings.Port}: {ex.Message}");
    return 1;
}
string portPart = settings.Port == 443 ? "" : ":" + settings.Port;
Console.WriteLine($"Updates stand-in: https://updates.example{portPart}/ on 127.0.0.1:{settings.Port}");
Console.WriteLine($"  data:    {settings.DataFile}");
Console.WriteLine($"  apk:     {settings.ApkFile} at /{LatestRelease.Package}.apk");
Console.WriteLine($"  cert:    {pem} ({certificate.Subject}, until {certificate.NotAfter:yyyy-MM-dd})");
Console.WriteLine("Updates ready.");
await app.WaitForShutdownAsync();
return 0;

async Task<string> Handle(HttpContext ctx)
{
    var req = ctx.Request;
    // a doubled slash in the path names the same file
    string path = System.Text.RegularExpressions.Regex.Replace(req.Path.Value ?? "/", "/{2,}", "/");

    if (path.Equals("/api/app.php", StringComparison.OrdinalIgnoreCase))
    {
        if (!HttpMethods.IsPost(req.Method))
        {
            ctx.Response.Headers.Allow = "POST";
            await Json(ctx, 405, new JsonObject { ["error"] = "POST the form token, app_id" });
            return "";
        }
        if (!req.HasFormContentType)
        {
            await Json(ctx, 400, new JsonObject { ["error"] = "form expected" });
            return "no form";
        }
        var form = await req.ReadFormAsync();
        string token = form["token"].ToString();
        string appId = form["app_id"].ToString();
        string note = $"token={token} app_id={appId}";
        if (string.IsNullOrEmpty(token))
        {
            await Json(ctx, 401, new JsonObject { ["error"] = "token missing" });
            return note;
        }
        if (appId != "AND_" + LatestRelease.Package)
        {
            await Json(ctx, 404, new JsonObject { ["error"] = "unknown app_id " + appId });
            return note;
        }
        var latest = LatestRelease.Load(settings.DataFile);
        await Json(ctx, 200, latest.ToAnswer());
        return $"{note} => version {latest.Version} build {latest.Build}{(latest.Mandatory ? " mandatory" : "")}";
    }

    if (path.Equals("/" + LatestRelease.Package + ".apk", StringComparison.Ordinal))
    {
        if (!HttpMethods.IsGet(req.Method) && !HttpMethods.IsHead(req.Method))
        {
            ctx.Response.StatusCode = 405;
            ctx.Response.Headers.Allow = "GET, HEAD";
            return "";
        }
        byte[] apk = await File.ReadAllBytesAsync(settings.ApkFile);
        ctx.Response.StatusCode = 200;
        ctx.Response.ContentType = "application/vnd.android.package-archive";
        ctx.Response.ContentLength = apk.Length;
        if (HttpMethods.IsGet(req.Method))
            await ctx.Response.Body.WriteAsync(apk);
        return $"{apk.Length} bytes";
    }

    ctx.Response.StatusCode = 404;
    return "";
}

static async Task Json(HttpContext ctx, int status, JsonObject body)
{
    ctx.Response.StatusCode = status;
    ctx.Response.ContentType = "application/json; charset=utf-8";
    await ctx.Response.WriteAsync(body.ToJsonString(new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
}

namespace Updates
{
    sealed class Settings
    {
        public string DataFile = "";
        public string ApkFile = "";
        public string CertDir = "";
        public int Port = 443;

        public static Settings? FromArgs(string[] args)
        {
            string? data = Environment.GetEnvironmentVariable("UPDATES_DATA");
            string? apk = Environment.GetEnvironmentVariable("UPDATES_APK");
            string? cert = Environment.GetEnvironmentVariable("UPDATES_CERT");
            string? port = Environment.GetEnvironmentVariable("UPDATES_PORT");
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i];
                string? v = null;
                int eq = a.IndexOf('=');
                bool inline = a.StartsWith("--") && eq > 0;   // --data=FILE as well as --data FILE
                if (inline) { v = a[(eq + 1)..]; a = a[..eq]; }
                else if (i + 1 < args.Length) v = args[i + 1];
                switch (a)
                {
                    case "--data": data = v; break;
                    case "--apk": apk = v; break;
                    case "--cert-dir": cert = v; break;
                    case "--port": port = v; break;
                    default: return null;
                }
                if (v == null) return null;
                if (!inline) i++;
            }

            // dotnet run starts the program from the build output; the sources' folder is recorded at build time.
            string? projectDir = typeof(Settings).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .FirstOrDefault(m => m.Key == "ProjectDir")?.Value;
            if (projectDir != null && !File.Exists(Path.Combine(projectDir, "latest.json"))) projectDir = null;
            string home = projectDir ?? AppContext.BaseDirectory;

            var st = new Settings
            {
                DataFile = Path.GetFullPath(string.IsNullOrWhiteSpace(data) ? Path.Combine(home, "latest.json") : data),
                ApkFile = Path.GetFullPath(string.IsNullOrWhiteSpace(apk) ? Path.Combine(home, LatestRelease.Package + ".apk") : apk),
                CertDir = Path.GetFullPath(string.IsNullOrWhiteSpace(cert) ? Path.Combine(home, "cert") : cert),
            };
            if (!string.IsNullOrWhiteSpace(port) && (!int.TryParse(port, out st.Port) || st.Port is < 1 or > 65535)) return null;
            return st;
        }
    }

    /// <summary>The release the server offers, as the data file describes it.</summary>
    sealed class LatestRelease
    {
        /// <summary>The app's package (AndroidManifest.xml); app_id is "AND_" + this.</summary>
        public const string Package = "it.obteren.galvatia";

        public string Version = "";
        public int Build;
        public string Date = "";
        public string Message = "";
        public string Os = "android";
        public bool Mandatory;
        public string Url = "https://updates.example/" + Package + ".apk";

        /// <summary>
        /// Reads {"version","build","date","message","os","mandatory","url"}; version and build are
        /// required, build an integer (a number or digits in a string), mandatory true/false, 1/0 or "1"/"0".
        /// </summary>
        public static LatestRelease Load(string file)
        {
            var node = JsonNode.Parse(File.ReadAllText(file), documentOptions: new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }) as JsonObject
                ?? throw new FormatException("not a JSON object");
            var r = new LatestRelease();
            r.Version = Text(node, "version") ?? throw new FormatException("\"version\" missing");
            string build = Text(node, "build") ?? throw new FormatException("\"build\" missing");
            if (!int.TryParse(build, NumberStyles.None, CultureInfo.InvariantCulture, out r.Build))
                throw new FormatException($"\"build\" is not a whole number: {build}");
            r.Date = Text(node, "date") ?? "";
            r.Message = Text(node, "message") ?? "";
            r.Os = Text(node, "os") ?? r.Os;
            r.Url = Text(node, "url") ?? r.Url;
            string mandatory = Text(node, "mandatory") ?? "false";
            r.Mandatory = mandatory switch
            {
                "true" or "1" => true,
                "false" or "0" or "" => false,
                _ => throw new FormatException($"\"mandatory\" is not true/false: {mandatory}"),
            };
            return r;
        }

        static string? Text(JsonObject o, string name)
        {
            var v = o[name];
            if (v == null) return null;
            if (v is JsonValue jv)
            {
                if (jv.TryGetValue<string>(out var s)) return s;
                return jv.ToJsonString();   // numbers and booleans as written
            }
            throw new FormatException($"\"{name}\" is not a plain value");
        }

        /// <summary>The answer in the update server's own field names and types (VersionModel).</summary>
        public JsonObject ToAnswer() => new()
        {
            ["version"] = Version,
            ["build"] = Build,
            ["os"] = Os,
            ["date"] = Date,
            ["mandatory_upd"] = Mandatory ? "1" : "0",
            ["message_upd"] = Message,
            ["url_upd"] = Url,
        };
    }
}
