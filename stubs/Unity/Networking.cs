// Stand-in for Unity's web requests (WWWForm, WWW, UnityWebRequest): real HTTP, the form url-encoded.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
    }

    // A coroutine that yields it waits until its request is done.
    public class WWW
    {
        readonly Task<string> request;
        public WWW(string url, WWWForm form) { request = Player.Fetch(url, form); }
        public bool isDone => request.IsCompleted;
        public string text => isDone ? request.Result : "";
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        string url;
        WWWForm form;
        public DownloadHandler downloadHandler = new DownloadHandler();

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri };
        public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest { url = uri, form = formData };

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            downloadHandler.request = Player.Fetch(url, form);
            return new UnityWebRequestAsyncOperation { request = downloadHandler.request };
        }

        /// <summary>
        /// Frees nothing in this stub, unlike Unity, where Dispose releases the request's
        /// resources.
        /// </summary>
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation
    {
        internal Task request;
        public bool isDone => request.IsCompleted;
    }

    public class DownloadHandler
    {
        internal Task<string> request;
        public string text => request != null && request.IsCompleted ? request.Result : "";
    }
}
