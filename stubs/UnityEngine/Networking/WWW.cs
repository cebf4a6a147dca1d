// Stand-in for the Unity engine (UnityEngine): WWW (GET download, yieldable until done) and WWWForm (multipart form).
using System;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest request;

        public WWW(string url)
        {
            request = UnityWebRequest.Get(url);
            request.SendWebRequest();
        }

        public override bool keepWaiting => !isDone;

        public bool isDone => request.isDone;

        public string error => request.error;

        public byte[] bytes => isDone ? request.downloadHandler.data : null;

        public string text => isDone ? request.downloadHandler.text : null;

        public Texture2D texture
        {
            get
            {
                var tex = new Texture2D(2, 2);
                LoadImageIntoTexture(tex);
                return tex;
            }
        }

        // Replaces the texture's size and pixels with the downloaded image (left as it was when nothing decodable arrived).
        public void LoadImageIntoTexture(Texture2D tex)
        {
            if (bytes != null && bytes.Length > 0)
                tex.LoadImage(bytes);
        }

        public void Dispose()
        {
            request.Dispose();
        }
    }

    public class WWWForm
    {
        internal readonly List<IMultipartFormSection> sections = new List<IMultipartFormSection>();

        public void AddField(string fieldName, string value)
        {
            sections.Add(new MultipartFormDataSection(fieldName, value));
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            sections.Add(new MultipartFormFileSection(fieldName, contents, fileName, mimeType));
        }
    }
}
