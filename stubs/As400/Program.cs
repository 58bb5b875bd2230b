// Stand-in for the AS400 server: the CGI programs mfvettor01.pgm .. mfvettor05.pgm under /CGIDEVPGM/
// that the app calls (login, rounds, parcel outcome, photo, token check), as described in
// PROTOCOL.md. It listens on 127.0.0.1:20601 (production) and 127.0.0.1:20609 (test) at once; the
// two are separate systems (a token of one is unknown to the other) over the same data file.
//
// Settings (command-line argument, else environment variable, else default):
//   --data FILE       AS400_DATA        data.json beside the project (or beside the program)
//   --out DIR         AS400_OUT         out/ beside the project (or beside the program)
//   --prod-port N     AS400_PROD_PORT   20601
//   --test-port N     AS400_TEST_PORT   20609
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http.Features;
using As400;

var settings = Settings.FromArgs(args);
if (settings == null)
{
    Console.Error.WriteLine("usage: As400 [--data FILE] [--out DIR] [--prod-port N] [--test-port N]");
    return 2;
}

Store store;
try
{
    store = Store.Load(settings.DataFile);
}
catch (Exception ex)
{
    Console.Error.WriteLine($"As400: cannot use data file {settings.DataFile}: {ex.Message}");
    return 1;
}

var servers = new Dictionary<int, Server>
{
    [settings.ProdPort] = new Server("production", settings.ProdPort, settings.OutDir, store),
    [settings.TestPort] = new Server("test", settings.TestPort, Path.Combine(settings.OutDir, "test"), store),
};
foreach (var s in servers.Values)
{
    Directory.CreateDirectory(s.OutcomesDir);
    Directory.CreateDirectory(s.PhotosDir);
}

var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
builder.Logging.ClearProviders();
builder.Logging.AddSimpleConsole().SetMinimumLevel(LogLevel.Warning);
builder.Logging.AddFilter("Microsoft.Extensions.Hosting", LogLevel.None); // a failed bind is reported below, in one line
builder.WebHost.ConfigureKestrel(k =>
{
    k.Listen(IPAddress.Loopback, settings.ProdPort);
    k.Listen(IPAddress.Loopback, settings.TestPort);
});
var app = builder.Build();

app.Run(async ctx =>
{
    var server = servers.TryGetValue(ctx.Connection.LocalPort, out var s) ? s : servers[settings.ProdPort];
    await server.Handle(ctx);
});

Console.WriteLine($"As400 stand-in: production http://127.0.0.1:{settings.ProdPort}/CGIDEVPGM/, test http://127.0.0.1:{settings.TestPort}/CGIDEVPGM/");
Console.WriteLine($"  data:    {settings.DataFile} ({store.Users.Count} users, {store.Rounds.Count} rounds, {store.Parcels.Count} parcels)");
foreach (var s in servers.Values)
    Console.WriteLine($"  {s.Name,-10} outcomes -> {s.OutcomesDir}{Path.DirectorySeparatorChar}<codice_collo>.json, photos -> {s.PhotosDir}{Path.DirectorySeparatorChar}<nome_foto>");
Console.WriteLine("  users:   " + string.Join(", ", store.Users.Select(u => $"{u.Username}/{u.Password}")));

try
{
    await app.StartAsync();
}
catch (Exception ex)
{
    Console.Error.WriteLine($"As400: cannot listen on 127.0.0.1:{settings.ProdPort} and :{settings.TestPort}: {ex.Message}");
    return 1;
}
Console.WriteLine("As400 ready.");
await app.WaitForShutdownAsync();
return 0;

namespace As400
{
    sealed class Settings
    {
        public string DataFile = "";
        public string OutDir = "";
        public int ProdPort = 20601;
        public int TestPort = 20609;

        public static Settings? FromArgs(string[] args)
        {
            string? data = Environment.GetEnvironmentVariable("AS400_DATA");
            string? outDir = Environment.GetEnvironmentVariable("AS400_OUT");
            string? prod = Environment.GetEnvironmentVariable("AS400_PROD_PORT");
            string? test = Environment.GetEnvironmentVariable("AS400_TEST_PORT");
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
                    case "--out": outDir = v; break;
                    case "--prod-port": prod = v; break;
                    case "--test-port": test = v; break;
                    default: return null;
                }
                if (v == null) return null;
                if (!inline) i++;
            }

            // dotnet run starts the program from the build output; the sources' folder is recorded at build time.
            string? projectDir = typeof(Settings).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .FirstOrDefault(m => m.Key == "ProjectDir")?.Value;
            if (projectDir != null && !File.Exists(Path.Combine(projectDir, "data.json"))) projectDir = null;
            string home = projectDir ?? AppContext.BaseDirectory;

            var st = new Settings
            {
                DataFile = Path.GetFullPath(string.IsNullOrWhiteSpace(data) ? Path.Combine(home, "data.json") : data),
                OutDir = Path.GetFullPath(string.IsNullOrWhiteSpace(outDir) ? Path.Combine(home, "out") : outDir),
            };
            if (!string.IsNullOrWhiteSpace(prod) && !int.TryParse(prod, out st.ProdPort)) return null;
            if (!string.IsNullOrWhiteSpace(test) && !int.TryParse(test, out st.TestPort)) return null;
            if (st.ProdPort == st.TestPort) return null;
            return st;
        }
    }

    /// <summary>One of the two AS400 systems (production or test): its own tokens and output folder.</summary>
    sealed class Server
    {
        public readonly string Name;
        public readonly int Port;
        public readonly string OutcomesDir;
        public readonly string PhotosDir;
        readonly Store store;
        readonly ConcurrentDictionary<string, Session> sessions = new();
        static readonly object WriteLock = new();
        static readonly object ConsoleLock = new();

        static readonly JsonSerializerOptions WireJson = new()
        {
            // the default encoder writes every non-ASCII character as \uXXXX, which CleanSerialized keeps
            PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        };
        static readonly JsonSerializerOptions FileJson = new()
        {
            WriteIndented = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };
        static readonly string[] AnomalyCodes = { "TC", "RF", "DR", "IS", "AL", "CA" };

        sealed record Session(User User, DateTime Expires);

        public Server(string name, int port, string outDir, Store store)
        {
            Name = name;
            Port = port;
            OutcomesDir = Path.Combine(outDir, "outcomes");
            PhotosDir = Path.Combine(outDir, "photos");
            this.store = store;
        }

        public async Task Handle(HttpContext ctx)
        {
            string target = ctx.Features.Get<IHttpRequestFeature>()?.RawTarget ?? "";
            if (!target.StartsWith('/')) target = ctx.Request.Path + ctx.Request.QueryString;
            string note = "";
            JsonObject answer;
            try
            {
                (answer, note) = await Dispatch(ctx, target);
            }
            catch (Exception ex)
            {
                answer = Fail("Errore interno del server: " + ex.Message);
            }

            bool ok = answer["Success"]?.GetValue<bool>() == true;
            string body = answer.ToJsonString(WireJson);
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            ctx.Response.StatusCode = 200;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength = bytes.Length;
            await ctx.Response.Body.WriteAsync(bytes);

            lock (ConsoleLock)
                Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [{Name} :{Port}] {ctx.Request.Method} {target}{note} -> "
                    + (ok ? "Success" : "FAIL " + answer["errmsg"]?.GetValue<string>()));
        }

        async Task<(JsonObject, string)> Dispatch(HttpContext ctx, string target)
        {
            var parts = target[1..].Split('/');
            if (parts.Length < 2 || !parts[0].Equals("CGIDEVPGM", StringComparison.OrdinalIgnoreCase))
                return (Fail("Percorso sconosciuto: " + target), "");
            string program = Decode(parts[1]).ToLowerInvariant();
            string[] a = parts.Skip(2).Select(Decode).ToArray();
            string Arg(int i) => i < a.Length ? a[i] : "";

            switch (program)
            {
                case "mfvettor01.pgm":
                    return (Login(Arg(0), a.Length > 2 ? string.Join("/", a.Skip(1)) : Arg(1)), "");
                case "mfvettor05.pgm":
                {
                    var user = UserOf(Arg(0));
                    if (user == null) return (Fail("Token non valido o scaduto"), "");
                    return (Ok(new JsonObject { ["username"] = user.Username, ["fullname"] = user.Fullname, ["email"] = user.Email }), "");
                }
                case "mfvettor02.pgm":
                {
                    var user = UserOf(Arg(0));
                    if (user == null) return (Fail("Token non valido o scaduto"), "");
                    var rounds = store.Rounds.Where(r => r.Owner == user).Select(r => r.Wire).ToList();
                    return (Ok(new JsonObject { ["consegne"] = JsonSerializer.SerializeToNode(rounds, WireJson) }), "");
                }
                case "mfvettor03.pgm":
                    return (Outcome(a, target), "");
                case "mfvettor04.pgm":
                {
                    if (!HttpMethods.IsPost(ctx.Request.Method))
                        return (Fail("La foto va inviata con POST"), "");
                    string content;
                    using (var reader = new StreamReader(ctx.Request.Body, Encoding.ASCII))
                        content = await reader.ReadToEndAsync();
                    return (Photo(Arg(0), a.Length > 2 ? string.Join("/", a.Skip(1)) : Arg(1), content), $" ({content.Length} chars)");
                }
                default:
                    return (Fail("Programma sconosciuto: " + program), "");
            }
        }

        JsonObject Login(string userName, string password)
        {
            var user = store.Users.FirstOrDefault(u => u.Username.Equals(userName.Trim(), StringComparison.OrdinalIgnoreCase));
            if (userName.Trim().Length == 0 || password.Length == 0 || user == null || user.Password != password)
                return Fail("Utente o password errati");

            string token = Base64Url(RandomNumberGenerator.GetBytes(24));
            var now = DateTime.Now;
            sessions[token] = new Session(user, now.AddSeconds(store.ExpiresIn));
            return Ok(new JsonObject
            {
                ["access_token"] = token,
                ["username"] = user.Username,
                ["fullname"] = user.Fullname,
                ["email"] = user.Email,
                ["expires_in"] = store.ExpiresIn,
                ["timestamp"] = now.ToString("yyyy-MM-dd-HH.mm.ss.ffffff", CultureInfo.InvariantCulture),
            });
        }

        User? UserOf(string token)
        {
            if (string.IsNullOrEmpty(token) || !sessions.TryGetValue(token, out var session)) return null;
            if (session.Expires < DateTime.Now)
            {
                sessions.TryRemove(token, out _);
                return null;
            }
            return session.User;
        }

        JsonObject Outcome(string[] a, string target)
        {
            if (a.Length < 14)
                return Fail($"Parametri mancanti: attesi 14, ricevuti {a.Length}");
            var user = UserOf(a[0]);
            if (user == null) return Fail("Token non valido o scaduto");

            string codiceConsegna = a[1], numeroRiga = a[2], codiceVettore = a[3], codiceCollo = a[4],
                dataOraConsegna = a[5], tipoPicking = a[6], latitudine = a[7], longitudine = a[8],
                dataOraSms = a[9], numeroTelSms = a[10], nomeFoto = a[11], codiceAnomalia = a[12],
                testoAnomalia = string.Join("/", a.Skip(13)); // a '/' in the free text splits it

            if (!store.Parcels.TryGetValue(codiceCollo, out var parcel))
                return Fail($"Collo {codiceCollo} non trovato");
            if (parcel.Round.Owner != user)
                return Fail($"Collo {codiceCollo} non assegnato all'utente {user.Username}");
            if (!int.TryParse(numeroRiga, NumberStyles.None, CultureInfo.InvariantCulture, out int riga))
                return Fail($"Numero riga non valido: {numeroRiga}");
            if (!IsStamp(dataOraConsegna))
                return Fail($"Data/ora consegna non valida: {dataOraConsegna}");
            if (tipoPicking is not ("B" or "M" or "X"))
                return Fail($"Tipo picking non valido: {tipoPicking}");
            if (!IsCoordinate(latitudine) || !IsCoordinate(longitudine))
                return Fail($"Coordinate non valide: {latitudine} {longitudine}");
            if (dataOraSms.Length > 0 && !IsStamp(dataOraSms))
                return Fail($"Data/ora SMS non valida: {dataOraSms}");
            if (codiceAnomalia.Length > 0 && !AnomalyCodes.Contains(codiceAnomalia))
                return Fail($"Codice anomalia non valido: {codiceAnomalia}");

            var warnings = new List<string>();
            if (codiceConsegna != parcel.Round.CodiceConsegna)
                warnings.Add($"codice_consegna {codiceConsegna} differs from the parcel's round {parcel.Round.CodiceConsegna}");
            if (codiceVettore != parcel.Round.CodiceVettore)
                warnings.Add($"codice_vettore {codiceVettore} differs from the parcel's round {parcel.Round.CodiceVettore}");
            if (riga != parcel.Wire.NumeroRiga)
                warnings.Add($"numero_riga {riga} differs from the parcel's {parcel.Wire.NumeroRiga}");
            if (tipoPicking == "X" && dataOraConsegna != "00010101000000")
                warnings.Add("tipo_picking X (not delivered) with a delivery time");
            if (tipoPicking != "X" && dataOraConsegna == "00010101000000")
                warnings.Add($"tipo_picking {tipoPicking} (delivered) without a delivery time");

            string file = Path.Combine(OutcomesDir, codiceCollo + ".json");
            var now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            lock (WriteLock)
            {
                string firstReceived = now;
                int times = 1;
                if (File.Exists(file))
                {
                    try
                    {
                        var old = JsonNode.Parse(File.ReadAllText(file));
                        firstReceived = old?["first_received"]?.GetValue<string>() ?? now;
                        times = (old?["times_received"]?.GetValue<int>() ?? 0) + 1;
                    }
                    catch (Exception) { }
                }
                var record = new JsonObject
                {
                    ["server"] = Name,
                    ["user"] = user.Username,
                    ["codice_consegna"] = codiceConsegna,
                    ["numero_riga"] = riga,
                    ["codice_vettore"] = codiceVettore,
                    ["codice_collo"] = codiceCollo,
                    ["data_ora_consegna"] = dataOraConsegna,
                    ["tipo_picking"] = tipoPicking,
                    ["latitudine"] = latitudine,
                    ["longitudine"] = longitudine,
                    ["data_ora_sms"] = dataOraSms,
                    ["numero_tel_sms"] = numeroTelSms,
                    ["nome_foto"] = nomeFoto,
                    ["codice_anomalia"] = codiceAnomalia,
                    ["testo_anomalia"] = testoAnomalia,
                    ["parcel"] = new JsonObject
                    {
                        ["codice_consegna"] = parcel.Round.CodiceConsegna,
                        ["codice_vettore"] = parcel.Round.CodiceVettore,
                        ["codice_filiale"] = parcel.Round.CodiceFiliale,
                        ["numero_riga"] = parcel.Wire.NumeroRiga,
                        ["codice_cliente"] = parcel.Wire.CodiceCliente,
                        ["descr_cliente"] = parcel.Wire.DescrCliente,
                        ["tip_documento"] = parcel.Wire.TipDocumento,
                        ["rif_documento"] = parcel.Wire.RifDocumento,
                    },
                    ["warnings"] = new JsonArray(warnings.Select(w => (JsonNode)JsonValue.Create(w)!).ToArray()),
                    ["first_received"] = firstReceived,
                    ["last_received"] = now,
                    ["times_received"] = times,
                    ["request"] = target,
                };
                WriteAtomically(file, Encoding.UTF8.GetBytes(record.ToJsonString(FileJson) + "\n"));
            }
            return Ok();
        }

        JsonObject Photo(string token, string nomeFoto, string content)
        {
            if (UserOf(token) == null) return Fail("Token non valido o scaduto");
            if (nomeFoto.Length == 0 || nomeFoto is "." or ".." || nomeFoto.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
                || nomeFoto.Contains('/') || nomeFoto.Contains('\\'))
                return Fail($"Nome foto non valido: {nomeFoto}");
            string base64 = new string(content.Where(c => !char.IsWhiteSpace(c)).ToArray());
            if (base64.Length == 0) return Fail("Foto vuota");
            byte[] jpeg;
            try { jpeg = Convert.FromBase64String(base64); }
            catch (FormatException) { return Fail("Foto non valida: il contenuto non e' base64"); }
            if (jpeg.Length == 0) return Fail("Foto vuota");
            if (jpeg.Length < 3 || jpeg[0] != 0xFF || jpeg[1] != 0xD8 || jpeg[2] != 0xFF)
                lock (ConsoleLock)
                    Console.WriteLine($"  warning: {nomeFoto} does not start like a JPEG (FF D8 FF); stored as received");
            lock (WriteLock)
                WriteAtomically(Path.Combine(PhotosDir, nomeFoto), jpeg);
            return Ok();
        }

        static void WriteAtomically(string file, byte[] bytes)
        {
            string tmp = file + ".tmp";
            File.WriteAllBytes(tmp, bytes);
            File.Move(tmp, file, overwrite: true);
        }

        static bool IsStamp(string s) =>
            s == "00010101000000"
            || (s.Length == 14 && DateTime.TryParseExact(s, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out _));

        static bool IsCoordinate(string s) =>
            double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) && d >= -180 && d <= 180;

        static string Decode(string segment)
        {
            try { return Uri.UnescapeDataString(segment); }
            catch (Exception) { return segment; }
        }

        static string Base64Url(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        static JsonObject Ok(JsonObject? fields = null)
        {
            var o = new JsonObject { ["Success"] = true, ["errmsg"] = "" };
            if (fields != null)
                foreach (var (k, v) in fields.ToList())
                {
                    fields.Remove(k);
                    o[k] = v;
                }
            return o;
        }

        static JsonObject Fail(string errmsg) => new() { ["Success"] = false, ["errmsg"] = errmsg };
    }
}
