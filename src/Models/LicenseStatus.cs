using System.Text.Json.Serialization;

namespace GaldeTro.Models;

[JsonConverter(typeof(JsonStringEnumConverter<LicenseStatus>))]
public enum LicenseStatus
{
    Active,
    Pending,
    Suspended,
    Revoked,
    Expired
}

/// <summary>
/// The value is the tab index of the licence window, so its order follows the tabs.
/// </summary>
public enum LicenseManagementTab
{
    Activation = 0,
    Management = 1
}
