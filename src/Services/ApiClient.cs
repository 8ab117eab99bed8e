using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

namespace Cysazo.Services;

/// <summary>Réponse du compte client (création ou connexion).</summary>
public class AuthResult
{
    public bool Ok { get; set; }
    public string? Error { get; set; }
    public string? Email { get; set; }
    public string? Token { get; set; }
}

/// <summary>Réponse du serveur de licences (vérification ou activation).</summary>
public class LicenseResult
{
    public bool Ok { get; set; }
    public string? Error { get; set; }
    public bool Licensed { get; set; }
    public string? LicenseKey { get; set; }
}

/// <summary>
/// Client du compte client web et du serveur de licences de l'éditeur (JSON sur HTTP).
/// Un refus du serveur revient avec Ok = false et son message ; une panne réseau lève une exception.
/// </summary>
public class ApiClient
{
    private const string DefaultBaseUrl = "https://vendor.example/cysazo/api/";

    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(20) };
    private static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        PropertyNameCaseInsensitive = true
    };

    private readonly string _baseUrl;
    private string? _token;

    public ApiClient()
    {
        // CYSAZO_API_URL replaces the vendor's address (a test server on this machine).
        var url = Environment.GetEnvironmentVariable("CYSAZO_API_URL");
        _baseUrl = string.IsNullOrWhiteSpace(url) ? DefaultBaseUrl : url!.TrimEnd('/') + "/";
    }

    /// <summary>Reprend la session enregistrée dans le coffre (jeton du compte client).</summary>
    public void RestoreSession(string? token) => _token = string.IsNullOrEmpty(token) ? null : token;

    public Task<AuthResult> RegisterAsync(string email, string password) => AuthenticateAsync("register", email, password);

    public Task<AuthResult> LoginAsync(string email, string password) => AuthenticateAsync("login", email, password);

    public Task<LicenseResult> CheckLicenseAsync() => SendAsync<LicenseResult>(HttpMethod.Get, "license", null);

    public Task<LicenseResult> ActivateLicenseAsync(string licenseKey, string fingerprint, string label) =>
        SendAsync<LicenseResult>(HttpMethod.Post, "license/activate", new { licenseKey, fingerprint, label });

    private async Task<AuthResult> AuthenticateAsync(string action, string email, string password)
    {
        var result = await SendAsync<AuthResult>(HttpMethod.Post, action, new { email, password });
        // The created or signed-in account becomes the client's session for licence calls.
        if (result.Ok) _token = result.Token;
        return result;
    }

    private async Task<T> SendAsync<T>(HttpMethod method, string path, object? body)
    {
        using var request = new HttpRequestMessage(method, _baseUrl + path);
        if (_token != null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token);
        if (body != null) request.Content = new StringContent(JsonSerializer.Serialize(body, Json), Encoding.UTF8, "application/json");
        using var response = await Http.SendAsync(request);
        // A refusal (4xx) also carries a { "ok": false, "error": "…" } body, read as a response.
        var text = await response.Content.ReadAsStringAsync();
        return JsonSerializer.Deserialize<T>(text, Json) ?? throw new InvalidDataException("Réponse vide du serveur.");
    }
}
