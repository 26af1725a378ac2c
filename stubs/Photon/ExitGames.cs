// Stands in for Photon PUN 2's ExitGames.Client.Photon (in-process, one local client): the property Hashtable.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { return TryGetValue(key, out object value) ? value : null; }
            set { base[key] = value; }
        }
    }
}

namespace ExitGames.Client.Photon.StructWrapping
{
    internal static class Namespace { }
}
