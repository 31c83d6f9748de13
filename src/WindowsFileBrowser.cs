using System;
using IO = System.IO;
using SFB;

public class WindowsFileBrowser : IFileBrowser
{
    public void Open(string title, string directory, string[] extensions, Action<string[]> cb)
    {
        // One unnamed filter covers all the given extensions; only a single file can be chosen.
        var extensionList = new[]
        { 
            new ExtensionFilter("", extensions) 
        };
        StandaloneFileBrowser.OpenFilePanelAsync(title, directory, extensionList, false, cb);
    }

    /// <summary>
    /// title is unused. The callback runs before Save returns: (true, filePath) on success, (false,
    /// empty) on any exception.
    /// </summary>
    public void Save(string title, string filePath, byte[] data, Action<bool, string> cb)
    {
        try
        {
            var directory = IO.Path.GetDirectoryName(filePath);
            if (directory != null)
                IO.Directory.CreateDirectory(directory);
            IO.File.WriteAllBytes(filePath, data);
        }
        catch (Exception)
        {
            cb(false, String.Empty);
            return;
        }

        cb(true, filePath);
    }
}
