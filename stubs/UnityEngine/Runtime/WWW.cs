// Stand-in for Unity's WWW: no network; a request finishes at once with an error and no text.
using System;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public WWW(string url)
        {
            this.url = url;
            error = "no network: " + url + " was not requested";
        }

        public string url { get; private set; }
        public string error { get; private set; }
        public string text { get { return ""; } }
        public bool isDone { get { return true; } }
        public override bool keepWaiting { get { return false; } }
        public void Dispose() { }
    }
}
