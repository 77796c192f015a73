// Stand-in for GarvoNia's wallpaper content server: the feed, the wallpaper files, feedback and
// update notes, served from a folder with one subfolder per wallpaper (named by its id) holding
// title.txt, icon.jpg, preview.mp4 and video.mp4.
// Usage: dotnet run --project stubs/WallpaperServer -- <folder> --urls https://127.0.0.1:5001
using Microsoft.Extensions.FileProviders;

if (args.Length < 1 || !Directory.Exists(args[0]))
{
    Console.Error.WriteLine("usage: WallpaperServer <folder> [--urls https://127.0.0.1:5001]");
    return 1;
}
string folder = Path.GetFullPath(args[0]);
WebApplicationBuilder builder = WebApplication.CreateBuilder(args[1..]);
WebApplication app = builder.Build();

// The files of each wallpaper, by GET and HEAD with their length.
app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(folder), RequestPath = "/files" });

// The feed: one entry for each subfolder that has a title.
app.MapPost("/wallpaper/list", (HttpRequest request) =>
{
    string root = $"{request.Scheme}://{request.Host}/files/";
    var result = Directory.GetDirectories(folder).Order()
        .Where(dir => File.Exists(Path.Combine(dir, "title.txt")))
        .Select(dir =>
        {
            string id = Path.GetFileName(dir);
            string files = root + Uri.EscapeDataString(id) + "/";
            return new
            {
                id,
                title = File.ReadAllText(Path.Combine(dir, "title.txt")).Trim(),
                url = files + "video.mp4",
                imageUrl = files + "icon.jpg",
                customAttrInfos = new Dictionary<string, string> { ["Poster"] = files + "preview.mp4" },
            };
        }).ToList();
    return Results.Json(new { succ = true, count = result.Count, result });
});

// Feedback is appended to feedback.txt in the folder.
app.MapPost("/wallpaper/feedback", async (HttpRequest request) =>
{
    string text = await new StreamReader(request.Body).ReadToEndAsync();
    await File.AppendAllTextAsync(Path.Combine(folder, "feedback.txt"), text + Environment.NewLine);
    return Results.Json(new { succ = true });
});

// The update notes: updateinfo.json in the folder, a list of {title, content, date_start, date_end}.
app.MapPost("/wallpaper/updateinfo", () =>
{
    string path = Path.Combine(folder, "updateinfo.json");
    return Results.Text(File.Exists(path) ? File.ReadAllText(path) : "[]", "application/json");
});

app.Run();
return 0;
