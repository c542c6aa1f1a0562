/*
 * Defines the platform file contract: resolving local paths, opening files, reading their bytes
 * and saving files locally.
 */
namespace altavel.IO.FileSystem
{
    public interface IFileHelper
    {
        string GetLocalFilePath(string filename);
        void OpenFile(string filePath, string fileName);

        byte[] ReadAllBytes(string filePath);
        string SaveFileLocally(string file);
    }
}
