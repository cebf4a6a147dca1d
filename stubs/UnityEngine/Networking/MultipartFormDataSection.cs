// Stand-in for the Unity engine (UnityEngine): multipart form sections posted by UnityWebRequest.Post.
using System.Text;

namespace UnityEngine.Networking
{
    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
        string fileName { get; }
        string contentType { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        public MultipartFormDataSection(string name, string data)
        {
            sectionName = name;
            sectionData = Encoding.UTF8.GetBytes(data ?? "");
        }

        public string sectionName { get; }
        public byte[] sectionData { get; }
        public string fileName => null;
        public string contentType => "text/plain; charset=utf-8";
    }

    /// <summary>
    /// This class is internal here, while Unity's MultipartFormFileSection is public and can be
    /// built by code outside the engine.
    /// </summary>
    internal class MultipartFormFileSection : IMultipartFormSection
    {
        public MultipartFormFileSection(string name, byte[] data, string fileName, string contentType)
        {
            sectionName = name;
            sectionData = data;
            this.fileName = fileName;
            this.contentType = contentType;
        }

        public string sectionName { get; }
        public byte[] sectionData { get; }
        public string fileName { get; }
        public string contentType { get; }
    }
}
