using System;

/// <summary>
/// The platform's file dialogs. Open hands the chosen paths to cb (an empty array when cancelled);
/// Save writes data to filePath and calls cb with the result and the path written.
/// </summary>
public interface IFileBrowser
{
    void Open(string title, string directory, string[] extensions, Action<string[]> cb);
    void Save(string title, string filePath, byte[] data, Action<bool, string> cb);
}
