// Stand-in for the GaldeTro licence and update server, for local tries only (not shipped).
// Licences: it never issues one, so activation is always refused (403), the list is empty and
// revoke answers 404. Updates: GET updates/latest answers from releases.json and downloads/ holds
// one placeholder file per release.
// Listens on http://localhost:5080 unless --urls (or ASPNETCORE_URLS) says otherwise; the data
// file is releases.json in the content root unless RELEASES_FILE (argument --RELEASES_FILE=path or
// environment variable) names another.
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
if (string.IsNullOrEmpty(app.Configuration["urls"]))
    app.Urls.Add("http://localhost:5080");

var contentRoot = app.Environment.ContentRootPath;
var releasesFile = Path.Combine(contentRoot, app.Configuration["RELEASES_FILE"] ?? "releases.json");
var downloadsDir = Path.Combine(contentRoot, "downloads");
var jsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web) { ReadCommentHandling = JsonCommentHandling.Skip };

// ---- Licencias: el servidor de pruebas no emite licencias ----
app.MapPost("/licenses/activate", () => Results.Json(new
{
    isValid = false,
    message = "Servidor de pruebas: no se puede activar la licencia. Este servidor local no emite licencias."
}, statusCode: StatusCodes.Status403Forbidden));

app.MapGet("/licenses", () => Results.Json(Array.Empty<object>()));

app.MapPost("/licenses/{id:guid}/revoke", (Guid id) =>
    Results.Json(new { message = "Licencia no encontrada." }, statusCode: StatusCodes.Status404NotFound));

// ---- Actualizaciones ----
app.MapGet("/updates/latest", (string? product, string? platform, string? currentVersion) =>
{
    var releases = JsonSerializer.Deserialize<List<Release>>(File.ReadAllText(releasesFile), jsonOptions) ?? [];
    var latest = releases
        .Where(r => string.Equals(r.ProductCode, product, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(r.Platform, platform, StringComparison.OrdinalIgnoreCase)
                    && Version.TryParse(r.Version, out _))
        .MaxBy(r => Version.Parse(r.Version));
    var current = Version.TryParse(currentVersion, out var parsed) ? parsed : new Version(0, 0);

    if (latest is null || Version.Parse(latest.Version) <= current)
        return Results.Json(new { updateAvailable = false });
    return Results.Json(new { updateAvailable = true, release = latest with { UpdateAvailable = true } });
});

app.MapGet("/downloads/{fileName}", (string fileName) =>
{
    var path = Path.Combine(downloadsDir, Path.GetFileName(fileName));
    return File.Exists(path) ? Results.File(path, "application/octet-stream", fileName) : Results.NotFound();
});

app.Run();

record Release(
    string ProductCode,
    string Version,
    string Platform,
    string DownloadUrl,
    string? ReleaseNotes,
    bool Mandatory,
    string? PublishedAt,
    bool UpdateAvailable = false);
