/*
 * Resolves paths relative to the data or persistent-data folder, then checks for, creates or
 * writes the folder or file there.
 */
using System.IO;
using UnityEngine;

namespace TelneRen.IO
{
    public enum UnityPath
    {
        DataFolder,
        PersistentDataFolder
    }

    // File helpers on paths relative to one of the application's folders.
    public static class FileUtils
    {
        private static string GetFullPath(UnityPath root, string relativePath)
        {
            // Any value other than DataFolder resolves against the persistent-data folder.
            string basePath = root == UnityPath.DataFolder ? Application.dataPath : Application.persistentDataPath;
            // Path.Combine returns relativePath unchanged when it is rooted.
            return Path.Combine(basePath, relativePath);
        }

        public static bool FolderExistsWithinPath(UnityPath root, string folder)
        {
            return Directory.Exists(GetFullPath(root, folder));
        }

        public static void CreateFolderWithinPath(UnityPath root, string folder)
        {
            Directory.CreateDirectory(GetFullPath(root, folder));
        }

        public static bool FileExistsWithinPath(UnityPath root, string file)
        {
            return File.Exists(GetFullPath(root, file));
        }

        public static void CreateFileWithinPath(UnityPath root, string file)
        {
            // File.Create returns an open stream, so it is disposed at once. This leaves an empty
            // file, truncating any existing one.
            File.Create(GetFullPath(root, file)).Dispose();
        }

        public static void WriteFileWithinPath(UnityPath root, string file, string data)
        {
            // Replaces the whole contents; the containing folder must already exist.
            File.WriteAllText(GetFullPath(root, file), data);
        }
    }
}
