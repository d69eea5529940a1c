/*
 * Asynchronous load and save of local files, as text or as serialized objects read back as T.
 */
using System.Threading.Tasks;

namespace BraviLor.Scripts.Services
{
    public interface IFileUtility
    {
        Task<T> LoadObjectFromLocal<T>(string fileName);
        Task<string> LoadTextFromFile(string fileName);
        Task SerializeAndSaveToLocalFile(object value, string fileName);
        Task SaveTextToLocalFile(string text, string fileName);
    }
}
