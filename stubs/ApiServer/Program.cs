// Remplaçant du compte client web et du serveur de licences de l'éditeur de Cysazo (service de
// connexion et de licences : il n'est pas reconstruit). Petit serveur HTTP local, sur 127.0.0.1 :
//   POST /register         { email, password }            → { ok, email, token } ou { ok: false, error }
//   POST /login            { email, password }            → { ok, email, token } ou { ok: false, error }
//   GET  /license                                          → { ok: true, licensed: false } (jamais de licence)
//   POST /license/activate { license_key, fingerprint, … } → { ok: false, error } (toujours refusée)
// Les comptes sont gardés en mémoire le temps que le serveur tourne.
//   dotnet run --project stubs/ApiServer -- [port]   (port par défaut : 5080)
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
var accounts = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

using var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"Serveur de comptes et licences (remplaçant) sur http://127.0.0.1:{port}/");

while (true)
{
    var context = await listener.GetContextAsync();
    var request = context.Request;
    JsonObject body;
    try { body = JsonNode.Parse(new StreamReader(request.InputStream).ReadToEnd()) as JsonObject ?? new JsonObject(); }
    catch (JsonException) { body = new JsonObject(); }
    string email = ((string?)body["email"] ?? "").Trim();
    string password = (string?)body["password"] ?? "";

    var (status, reply) = (request.HttpMethod, request.Url!.AbsolutePath.TrimEnd('/')) switch
    {
        ("POST", "/register") when email.Length == 0 || password.Length == 0 =>
            (400, Refusal("Merci de renseigner l'email et le mot de passe.")),
        ("POST", "/register") when !accounts.TryAdd(email, Hash(password)) =>
            (409, Refusal("Un compte existe déjà avec cet email.")),
        ("POST", "/register") => (200, Session(email)),
        ("POST", "/login") when !accounts.TryGetValue(email, out var hash) || hash != Hash(password) =>
            (401, Refusal("Email ou mot de passe incorrect.")),
        ("POST", "/login") => (200, Session(email)),
        ("GET", "/license") => (200, new JsonObject { ["ok"] = true, ["licensed"] = false, ["license_key"] = null }),
        ("POST", "/license/activate") => (403, Refusal("Clé de licence inconnue ou déjà activée.")),
        _ => (404, Refusal("Adresse inconnue."))
    };

    var bytes = Encoding.UTF8.GetBytes(reply.ToJsonString());
    context.Response.StatusCode = status;
    context.Response.ContentType = "application/json; charset=utf-8";
    context.Response.ContentLength64 = bytes.Length;
    context.Response.OutputStream.Write(bytes);
    context.Response.Close();
}

static string Hash(string password) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password)));

static JsonObject Refusal(string message) => new() { ["ok"] = false, ["error"] = message };

static JsonObject Session(string email) =>
    new() { ["ok"] = true, ["email"] = email, ["token"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)) };
