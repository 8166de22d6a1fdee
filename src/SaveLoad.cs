using System.IO;
using UnityEngine;

/// <summary>
/// Saving and loading of the player's data, plus the files the game keeps on the device (under
/// Application.persistentDataPath), such as friends' profile pictures.
/// </summary>
public abstract class SaveLoad
{
    public abstract void Save(BaseData data, string reason);

    public abstract BaseData Load();

    public bool FileExists(string fileName)
    {
        return File.Exists(FilePath(fileName));
    }

    public void SaveTexture2DAsPNG(Texture2D tex, string fileName)
    {
        File.WriteAllBytes(FilePath(fileName), tex.EncodeToPNG());
    }

    /// <summary>
    /// The picture in the file, on a texture of the given size until the image sets its own; null
    /// when the file is missing or is no image.
    /// </summary>
    public static Texture2D LoadPNGAsTexture2D(string fileName, int width, int height)
    {
        string path = FilePath(fileName);
        if (!File.Exists(path))
        {
            return null;
        }
        Texture2D tex = new Texture2D(width, height);
        return tex.LoadImage(File.ReadAllBytes(path)) ? tex : null;
    }

    private static string FilePath(string fileName)
    {
        return Path.Combine(Application.persistentDataPath, fileName);
    }
}
