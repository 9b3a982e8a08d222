// Stand-in for Photon's ExitGames.Client.Photon.Hashtable: a dictionary whose indexer gives null for a missing key.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }
        public Hashtable(IDictionary<object, object> other) : base(other) { }

        public new object this[object key]
        {
            get { object v; return TryGetValue(key, out v) ? v : null; }
            set { base[key] = value; }
        }
    }
}
