/*
 * Caches the license state in vault settings, loads it when constructed, and updates it from the
 * server through the API client. A refresh overwrites the cache only on an Ok reply. Activation
 * sends the key with a hashed machine fingerprint and the plain machine name.
 */
using System.Security.Cryptography;
using System.Text;

namespace Cysazo.Services;

public class LicenseService
{
    private readonly ApiClient _api;
    private readonly VaultService _vault;
    public bool IsLicensed { get; private set; }
    public string? LicenseKey { get; private set; }

    public LicenseService(ApiClient api, VaultService vault)
    {
        _api = api; _vault = vault;
        // Only the stored string "1" counts as licensed; a missing setting gives false.
        IsLicensed = _vault.GetSetting("license_active") == "1";
        LicenseKey = _vault.GetSetting("license_key");
    }

    public async Task RefreshFromServerAsync()
    {
        try
        {
            var r = await _api.CheckLicenseAsync();
            // A non-Ok reply or any exception leaves both memory and stored settings as they were.
            if (r.Ok)
            {
                IsLicensed = r.Licensed;
                LicenseKey = r.LicenseKey;
                _vault.SetSetting("license_active", IsLicensed ? "1" : "0");
                // A null key is stored as "", so after a restart LicenseKey reads back "" rather
                // than null.
                _vault.SetSetting("license_key", LicenseKey ?? "");
            }
        }
        catch { /* fail open: keep cached state */ }
    }

    public async Task<(bool ok, string? error)> ActivateAsync(string licenseKey)
    {
        var r = await _api.ActivateLicenseAsync(licenseKey, MachineFingerprint.Get(), MachineFingerprint.Label());
        if (!r.Ok)
            return (false, r.Error ?? "Activation impossible");
        // Set true on any Ok reply, without reading a licensed flag from the response.
        IsLicensed = true;
        LicenseKey = r.LicenseKey;
        _vault.SetSetting("license_active", "1");
        _vault.SetSetting("license_key", LicenseKey ?? "");
        return (true, null);
    }
}

public static class MachineFingerprint
{
    /// <summary>Empreinte stable de la machine (MachineGuid Windows, haché) pour lier une licence à un PC.</summary>
    public static string Get()
    {
        string raw;
        try
        {
            using var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                @"SOFTWARE\Microsoft\Cryptography");
            // A missing key or value falls back to the machine name, as does any registry
            // exception.
            raw = key?.GetValue("MachineGuid") as string ?? Environment.MachineName;
        }
        catch
        {
            raw = Environment.MachineName;
        }
        byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(raw));
        // 32-byte SHA-256 as 64 uppercase hex characters, so the raw identifier is never sent.
        return Convert.ToHexString(hash);
    }

    public static string Label() => Environment.MachineName;
}
