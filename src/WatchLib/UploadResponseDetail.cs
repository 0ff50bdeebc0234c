/*
 * Turns an HTTP response body into a one-line summary: line breaks become spaces, blank input
 * gives an empty string, and text over 512 characters is cut and ends in "...".
 */
namespace WatchLib;

public static class UploadResponseDetail
{
    public const int MaxBodyCharacters = 512;

    public static string Summarize(string responseBody)
    {
        if (string.IsNullOrWhiteSpace(responseBody))
        {
            return string.Empty;
        }

        var normalized = responseBody.ReplaceLineEndings(" ").Trim();
        return normalized.Length <= MaxBodyCharacters
            ? normalized
            : normalized[..MaxBodyCharacters] + "...";
    }
}
