#:sdk Microsoft.NET.Sdk.Web
// Stand-in for the upload server, as a .NET file-based app:
//   dotnet run stubs/UploadServer.cs -- [folder] [url]
// A POST to /upload with a Bearer token saves the multipart field "file" into the folder and
// answers 200; without a token it answers 401. It binds 127.0.0.1 only.

var folder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "crwatch-uploads");
var url = args.Length > 1 ? args[1] : "http://127.0.0.1:5080";
Directory.CreateDirectory(folder);

var app = WebApplication.Create();

app.MapPost("/upload", async (HttpRequest request) => {
    var authorization = request.Headers.Authorization.ToString();
    if (!authorization.StartsWith("Bearer ", StringComparison.Ordinal) || authorization.Length <= "Bearer ".Length) {
        return Results.Unauthorized();
    }

    var form = await request.ReadFormAsync();
    var file = form.Files["file"];
    if (file == null) {
        return Results.BadRequest("The multipart field 'file' is missing.");
    }

    var target = Path.Combine(folder, Path.GetFileName(file.FileName));
    await using (var stream = File.Create(target)) {
        await file.CopyToAsync(stream);
    }

    app.Logger.LogInformation("Saved {File} ({Length} bytes)", target, file.Length);
    return Results.Ok();
});

app.Run(url);
