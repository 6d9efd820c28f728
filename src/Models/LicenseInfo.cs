/*
 * Describes a license record whose JSON field names are fixed by the attributes. It adds two
 * helpers: one masks the key for display, and the other compares the optional expiry with a
 * reference time.
 */
using System;
using System.Text.Json.Serialization;

namespace GaldeTro.Models
{
    public sealed class LicenseInfo
    {
        [JsonPropertyName("id")]
        public Guid Id { get; set; }

        [JsonPropertyName("licenseKey")]
        public string LicenseKey { get; set; } = string.Empty;

        [JsonPropertyName("product")]
        public string ProductName { get; set; } = string.Empty;

        [JsonPropertyName("ownerName")]
        public string OwnerName { get; set; } = string.Empty;

        [JsonPropertyName("ownerEmail")]
        public string OwnerEmail { get; set; } = string.Empty;

        [JsonPropertyName("issuedAt")]
        public DateTimeOffset IssuedAt { get; set; }

        [JsonPropertyName("expiresAt")]
        public DateTimeOffset? ExpiresAt { get; set; }

        [JsonPropertyName("status")]
        public LicenseStatus Status { get; set; }

        [JsonPropertyName("notes")]
        public string? Notes { get; set; }

        [JsonPropertyName("signature")]
        public string Signature { get; set; } = string.Empty;

        [JsonPropertyName("machineFingerprint")]
        public string MachineFingerprint { get; set; } = string.Empty;

        public string GetMaskedKey()
        {
            // Blank keys and keys shorter than eight characters get a fixed mask, so the slices
            // below always have four characters to take from each end.
            if (string.IsNullOrWhiteSpace(LicenseKey) || LicenseKey.Length < 8)
                return "••••••";

            // Only the first and last four characters survive whatever the key's length, so
            // "ABCD1234WXYZ" becomes "ABCD-****-****-WXYZ".
            var prefix = LicenseKey[..4];
            var suffix = LicenseKey[^4..];
            return $"{prefix}-****-****-{suffix}";
        }

        public bool IsExpired(DateTimeOffset? reference = null)
        {
            // A license without ExpiresAt never expires.
            if (ExpiresAt is null)
                return false;

            // Callers may pass a fixed time to evaluate against. The comparison is strict, so an
            // expiry equal to that time is not yet expired.
            var refDate = reference ?? DateTimeOffset.UtcNow;
            return ExpiresAt.Value < refDate;
        }
    }
}
