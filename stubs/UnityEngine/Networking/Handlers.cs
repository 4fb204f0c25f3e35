// Stand-in for UnityEngine.Networking's download and upload handlers and form sections (Unity's web request module): what a
// UnityWebRequest sends and what it keeps of the answer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        // Written by the request's task before the request is done, read after.
        byte[] received;
        string receivedContentType;

        public bool isDone { get; internal set; }

        public byte[] data
        {
            get { return GetData(); }
        }

        public string text
        {
            get { return GetText(); }
        }

        protected byte[] Received
        {
            get { return received; }
        }

        protected virtual byte[] GetData()
        {
            return null;
        }

        // The body decoded with the charset of its Content-Type, UTF-8 by default.
        protected virtual string GetText()
        {
            var bytes = GetData();
            if (bytes == null) return null;
            var encoding = Encoding.UTF8;
            var charset = (receivedContentType ?? "").Split(';').Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("charset=", StringComparison.OrdinalIgnoreCase));
            if (charset != null)
            {
                try
                {
                    encoding = Encoding.GetEncoding(charset.Substring(8).Trim('"'));
                }
                catch (ArgumentException)
                {
                }
            }
            return encoding.GetString(bytes);
        }

        internal void Receive(byte[] body, string contentType)
        {
            received = body;
            receivedContentType = contentType;
            CompleteContent();
            isDone = true;
        }

        protected virtual void CompleteContent()
        {
        }

        /// <summary>
        /// Does nothing in this stub, so data and text stay readable after Dispose, whereas Unity's
        /// Dispose frees the handler's native memory.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        protected override byte[] GetData()
        {
            return Received ?? new byte[0];
        }

        public static string GetContent(UnityWebRequest www)
        {
            return www.downloadHandler == null ? null : www.downloadHandler.text;
        }
    }

    // The texture's size is read from the image; its pixels stay blank (no image decoding here).
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        readonly bool readable;
        Texture2D loaded;

        public DownloadHandlerTexture() : this(true)
        {
        }

        public DownloadHandlerTexture(bool readable)
        {
            this.readable = readable;
        }

        public Texture2D texture
        {
            get
            {
                if (loaded == null && Received != null)
                {
                    var t = new Texture2D(2, 2);
                    t.LoadImage(Received, !readable);
                    loaded = t;
                }
                return loaded;
            }
        }

        protected override byte[] GetData()
        {
            return Received;
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            return www.downloadHandler is DownloadHandlerTexture t ? t.texture : null;
        }
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] payload;

        public byte[] data
        {
            get { return payload; }
        }

        public string contentType { get; set; } = "application/octet-stream";

        public float progress { get; internal set; }

        public virtual void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            payload = data;
        }
    }

    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
        string fileName { get; }
        string contentType { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        readonly string name;
        readonly byte[] content;
        readonly string type;

        public MultipartFormDataSection(string name, byte[] data, string contentType)
        {
            if (data == null || data.Length == 0) throw new ArgumentException("Cannot create a multipart form data section without data");
            this.name = name;
            content = data;
            type = contentType;
        }

        public MultipartFormDataSection(string name, byte[] data) : this(name, data, null)
        {
        }

        public MultipartFormDataSection(byte[] data) : this(null, data, null)
        {
        }

        public MultipartFormDataSection(string name, string data, Encoding encoding, string contentType)
            : this(name, (encoding ?? Encoding.UTF8).GetBytes(data ?? ""), contentType + "; encoding=" + (encoding ?? Encoding.UTF8).WebName)
        {
        }

        public MultipartFormDataSection(string name, string data, string contentType) : this(name, data, Encoding.UTF8, contentType)
        {
        }

        public MultipartFormDataSection(string name, string data) : this(name, data, "text/plain")
        {
        }

        public MultipartFormDataSection(string data) : this(null, data)
        {
        }

        public string sectionName
        {
            get { return name; }
        }

        public byte[] sectionData
        {
            get { return content; }
        }

        public string fileName
        {
            get { return null; }
        }

        public string contentType
        {
            get { return type; }
        }
    }

    internal static class Multipart
    {
        // The body of a multipart/form-data request with the given boundary.
        internal static byte[] Serialize(List<IMultipartFormSection> sections, byte[] boundary)
        {
            var b = Encoding.ASCII.GetString(boundary);
            using (var body = new MemoryStream())
            {
                void Write(string s)
                {
                    var bytes = Encoding.UTF8.GetBytes(s);
                    body.Write(bytes, 0, bytes.Length);
                }

                foreach (var section in sections ?? new List<IMultipartFormSection>())
                {
                    Write("--" + b + "\r\n");
                    var disposition = "Content-Disposition: form-data";
                    if (section.sectionName != null) disposition += "; name=\"" + section.sectionName + "\"";
                    if (section.fileName != null) disposition += "; filename=\"" + section.fileName + "\"";
                    Write(disposition + "\r\n");
                    Write("Content-Type: " + (section.contentType ?? "application/octet-stream") + "\r\n\r\n");
                    var data = section.sectionData ?? new byte[0];
                    body.Write(data, 0, data.Length);
                    Write("\r\n");
                }
                Write("--" + b + "--\r\n");
                return body.ToArray();
            }
        }
    }
}
