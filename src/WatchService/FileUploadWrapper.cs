namespace WatchService;

using System.Net.Http.Headers;
using System.Security.Principal;
using WatchLib;

public interface IFileUploader {
    /// <summary>
    /// True when the upload server answered with a success status.
    /// </summary>
    Task<bool> UploadAsync(string fileName, string filePath, string token);
}

/// <summary>
/// Posts a file as the multipart field "file" to the upload endpoint, with the token as Bearer
/// token, under the service identity the config names.
/// </summary>
public class FileUploadWrapper : IFileUploader {
    static readonly HttpClient Client = new();

    readonly bool _useCurrentUser;

    public FileUploadWrapper() : this(true) {
    }

    public FileUploadWrapper(bool useCurrentUser) {
        _useCurrentUser = useCurrentUser;
    }

    public async Task<bool> UploadAsync(string fileName, string filePath, string token) {
        using var accessToken = LoginWrapper.GetAccessTokenForService(_useCurrentUser);

        return await WindowsIdentity.RunImpersonatedAsync(accessToken, async () => {
            var endpoint = AppSecrets.GetRequired(AppSecrets.UploadEndpoint);

            await using var stream = File.OpenRead(filePath);
            using var content = new MultipartFormDataContent {
                { new StreamContent(stream), "file", fileName }
            };
            using var request = new HttpRequestMessage(HttpMethod.Post, endpoint) { Content = content };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            using var response = await Client.SendAsync(request);
            return response.IsSuccessStatusCode;
        });
    }
}
