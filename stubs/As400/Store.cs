// The AS400 stand-in's data: users and their rounds of parcels, read from data.json and checked
// against the formats the app expects (PROTOCOL.md). In the file a round lists its stops, each stop
// the client fields once and its parcels; on the wire (mfvettor02) every parcel carries the client
// fields of its stop, so that the parcels of a stop have identical client fields.
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace As400
{
    sealed class User
    {
        public string Username = "", Password = "", Fullname = "", Email = "";
    }

    sealed class Round
    {
        public User Owner = null!;
        public string CodiceConsegna = "", CodiceFiliale = "", CodiceVettore = "";
        public WireRound Wire = null!;
    }

    sealed class Parcel
    {
        public Round Round = null!;
        public WireParcel Wire = null!;
    }

    // ---- what mfvettor02 sends (property names become snake_case: codice_consegna, ...) ----

    sealed class WireRound
    {
        public string CodiceConsegna { get; set; } = "";
        public string CodiceFiliale { get; set; } = "";
        public string CodiceVettore { get; set; } = "";
        public string DescrVettore { get; set; } = "";
        public List<WireParcel> Colli { get; set; } = new();
    }

    sealed class WireParcel
    {
        public string CodiceCliente { get; set; } = "";
        public string DescrCliente { get; set; } = "";
        public string IndirCliente { get; set; } = "";
        public string CittaCliente { get; set; } = "";
        public string ProvCliente { get; set; } = "";
        public string CapCliente { get; set; } = "";
        public string NumCellulare { get; set; } = "";
        public int NumeroRiga { get; set; }
        public string CodiceCollo { get; set; } = "";
        public string TipDocumento { get; set; } = "";
        public string RifDocumento { get; set; } = "";
        public string OrarioConsegna { get; set; } = "";
        public string Agente { get; set; } = "";
        public string TelefonoAgente { get; set; } = "";
        public List<WireNote> Note { get; set; } = new();
    }

    sealed class WireNote
    {
        public string SequenzaNota { get; set; } = "";
        public string DescrNota { get; set; } = "";
    }

    // ---- data.json ----

    sealed class DataFile
    {
        public long? ExpiresIn { get; set; }
        public List<DataUser>? Users { get; set; }
    }

    sealed class DataUser
    {
        public string? Username { get; set; }
        public string? Password { get; set; }
        public string? Fullname { get; set; }
        public string? Email { get; set; }
        public List<DataRound>? Rounds { get; set; }
    }

    sealed class DataRound
    {
        public string? CodiceConsegna { get; set; }
        public string? CodiceFiliale { get; set; }
        public string? CodiceVettore { get; set; }
        public string? DescrVettore { get; set; }
        public List<DataStop>? Stops { get; set; }
    }

    /// <summary>A stop: the client fields, and defaults its parcels take unless they set their own.</summary>
    sealed class DataStop
    {
        public string? CodiceCliente { get; set; }
        public string? DescrCliente { get; set; }
        public string? IndirCliente { get; set; }
        public string? CittaCliente { get; set; }
        public string? ProvCliente { get; set; }
        public string? CapCliente { get; set; }
        public string? NumCellulare { get; set; }
        public string? TipDocumento { get; set; }
        public string? RifDocumento { get; set; }
        public string? OrarioConsegna { get; set; }
        public string? Agente { get; set; }
        public string? TelefonoAgente { get; set; }
        public List<WireNote>? Note { get; set; }
        public List<DataParcel>? Colli { get; set; }
    }

    sealed class DataParcel
    {
        public int? NumeroRiga { get; set; }
        public string? CodiceCollo { get; set; }
        public string? TipDocumento { get; set; }
        public string? RifDocumento { get; set; }
        public string? OrarioConsegna { get; set; }
        public string? Agente { get; set; }
        public string? TelefonoAgente { get; set; }
        public List<WireNote>? Note { get; set; }
    }

    sealed class Store
    {
        public long ExpiresIn = 86400;
        public List<User> Users = new();
        public List<Round> Rounds = new();
        public Dictionary<string, Parcel> Parcels = new(StringComparer.Ordinal);

        static readonly JsonSerializerOptions DataJson = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
            UnmappedMemberHandling = System.Text.Json.Serialization.JsonUnmappedMemberHandling.Disallow,
        };

        public static Store Load(string file)
        {
            var data = JsonSerializer.Deserialize<DataFile>(File.ReadAllText(file), DataJson)
                ?? throw new InvalidDataException("empty file");
            var store = new Store();
            var errors = new List<string>();
            void Check(bool ok, string msg) { if (!ok) errors.Add(msg); }

            if (data.ExpiresIn is long e)
            {
                Check(e > 0, "expires_in must be positive");
                store.ExpiresIn = e;
            }
            Check(data.Users is { Count: > 0 }, "no users");
            var roundKeys = new HashSet<string>();
            foreach (var du in data.Users ?? new())
            {
                var user = new User
                {
                    Username = (du.Username ?? "").Trim(),
                    Password = du.Password ?? "",
                    Fullname = du.Fullname ?? "",
                    Email = du.Email ?? "",
                };
                string who = $"user '{user.Username}'";
                Check(user.Username.Length > 0 && !user.Username.Contains('/') && !user.Username.Contains('?'), $"{who}: user name empty or with / or ?");
                Check(user.Password.Length > 0 && !user.Password.Contains('/') && !user.Password.Contains('?') && !user.Password.Contains('#'),
                    $"{who}: password empty or with / ? # (the app cannot send those)");
                Check(!store.Users.Any(u => u.Username.Equals(user.Username, StringComparison.OrdinalIgnoreCase)), $"{who}: listed twice");
                store.Users.Add(user);

                foreach (var dr in du.Rounds ?? new())
                {
                    var round = new Round
                    {
                        Owner = user,
                        CodiceConsegna = dr.CodiceConsegna ?? "",
                        CodiceFiliale = dr.CodiceFiliale ?? "",
                        CodiceVettore = dr.CodiceVettore ?? "",
                    };
                    round.Wire = new WireRound
                    {
                        CodiceConsegna = round.CodiceConsegna,
                        CodiceFiliale = round.CodiceFiliale,
                        CodiceVettore = round.CodiceVettore,
                        DescrVettore = dr.DescrVettore ?? "",
                    };
                    string where = $"{who}, round '{round.CodiceVettore} {round.CodiceConsegna}'";
                    Check(round.CodiceConsegna.Length > 0 && round.CodiceVettore.Length > 0, $"{where}: codice_consegna and codice_vettore are required");
                    Check(roundKeys.Add(round.CodiceVettore + " " + round.CodiceConsegna), $"{where}: listed twice");
                    var stopKeys = new HashSet<string>();
                    var righe = new HashSet<int>();
                    foreach (var ds in dr.Stops ?? new())
                    {
                        string stopKey = string.Join("|", ds.CodiceCliente, ds.DescrCliente, ds.IndirCliente, ds.CittaCliente, ds.ProvCliente, ds.CapCliente);
                        string at = $"{where}, stop '{stopKey}'";
                        Check(stopKeys.Add(stopKey), $"{at}: two stops with the same client and address would be one stop in the app");
                        Check(Regex.IsMatch(ds.NumCellulare ?? "", @"^[0-9]{10}$"), $"{at}: num_cellulare must be 10 digits");
                        Check(ds.Colli is { Count: > 0 }, $"{at}: no parcels");
                        foreach (var dp in ds.Colli ?? new())
                        {
                            var wp = new WireParcel
                            {
                                CodiceCliente = ds.CodiceCliente ?? "",
                                DescrCliente = ds.DescrCliente ?? "",
                                IndirCliente = ds.IndirCliente ?? "",
                                CittaCliente = ds.CittaCliente ?? "",
                                ProvCliente = ds.ProvCliente ?? "",
                                CapCliente = ds.CapCliente ?? "",
                                NumCellulare = ds.NumCellulare ?? "",
                                NumeroRiga = dp.NumeroRiga ?? 0,
                                CodiceCollo = dp.CodiceCollo ?? "",
                                TipDocumento = dp.TipDocumento ?? ds.TipDocumento ?? "E",
                                RifDocumento = dp.RifDocumento ?? ds.RifDocumento ?? "",
                                OrarioConsegna = dp.OrarioConsegna ?? ds.OrarioConsegna ?? "",
                                Agente = dp.Agente ?? ds.Agente ?? "",
                                TelefonoAgente = dp.TelefonoAgente ?? ds.TelefonoAgente ?? "",
                                Note = dp.Note ?? ds.Note ?? new(),
                            };
                            string p = $"{where}, parcel '{wp.CodiceCollo}'";
                            Check(Regex.IsMatch(wp.CodiceCollo, "^[0-9]+$"), $"{p}: codice_collo must be digits");
                            Check(!store.Parcels.ContainsKey(wp.CodiceCollo), $"{p}: codice_collo listed twice");
                            Check(wp.NumeroRiga > 0 && righe.Add(wp.NumeroRiga), $"{p}: numero_riga missing or repeated in the round");
                            Check(wp.TipDocumento is "E" or "R" or "L", $"{p}: tip_documento must be E, R or L");
                            Check(DateTime.TryParseExact(wp.OrarioConsegna, "HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out _),
                                $"{p}: orario_consegna must be HHmmss");
                            Check(wp.TelefonoAgente.Length == 0 || Regex.IsMatch(wp.TelefonoAgente, "^[0-9]{6,13}$"), $"{p}: telefono_agente must be digits");
                            Check(wp.Note.All(n => Regex.IsMatch(n.SequenzaNota, "^[0-9]+$")), $"{p}: sequenza_nota must be (zero-padded) digits");
                            round.Wire.Colli.Add(wp);
                            store.Parcels.TryAdd(wp.CodiceCollo, new Parcel { Round = round, Wire = wp });
                        }
                    }
                    Check(round.Wire.Colli.Count > 0, $"{where}: no parcels");
                    store.Rounds.Add(round);
                }
            }
            if (errors.Count > 0)
                throw new InvalidDataException(Environment.NewLine + string.Join(Environment.NewLine, errors.Select(x => "  " + x)));
            return store;
        }
    }
}
