// Stand-in for Alpha Port Share Pro's update server, which can't be had here.
// GET /license/update.php answers "success": true plus the release published in the
// JSON file named by --release, read anew on each request, so an edit of the file
// publishes another release. The address comes from ASP.NET's own --urls.
using System.Text.Json.Nodes;

var app = WebApplication.CreateBuilder(args).Build();

string releasePath = app.Configuration["release"] ??
    throw new InvalidOperationException("Name the release file with --release <path>.");

app.MapGet("/license/update.php", async () =>
{
    var release = JsonNode.Parse(await File.ReadAllTextAsync(releasePath))!.AsObject();
    release["success"] = true;
    return Results.Text(release.ToJsonString(), "application/json");
});

app.Run();
