// Stand-in for PUN's PhotonStream: values written in order are read back in the same order.
using System.Collections.Generic;
using UnityEngine;

public class PhotonStream
{
    readonly bool write;
    readonly List<object> data;
    int next;

    /// Host call: a writing stream (incomingData null) or a reading one over data another stream wrote.
    public PhotonStream(bool write, object[] incomingData)
    {
        this.write = write;
        data = incomingData == null ? new List<object>() : new List<object>(incomingData);
    }

    public bool isWriting { get { return write; } }

    public void Serialize<T>(ref T value)
    {
        if (write) data.Add(value);
        else if (next < data.Count) value = (T)data[next++];
    }

    /// Host call: what was written, to feed a reading stream.
    public object[] ToArray() { return data.ToArray(); }
}
