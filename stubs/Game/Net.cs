// Stand-in for the game's networking and hashing: a ZDO holds one networked object's int values by
// key, a ZNetView joins a game object to its ZDO and says whether this client owns it, and the stable
// hash gives every client the same key for the same text.
using System.Collections.Generic;
using UnityEngine;

public static class StringExtensionMethods
{
    public static int GetStableHashCode(this string text)
    {
        unchecked
        {
            int hash = 5381;
            foreach (char c in text)
            {
                hash = (hash * 33) ^ c;
            }

            return hash;
        }
    }
}

public sealed class ZDO
{
    private readonly Dictionary<int, int> _ints = new Dictionary<int, int>();

    public int GetInt(int hash, int defaultValue = 0)
    {
        int value;
        return _ints.TryGetValue(hash, out value) ? value : defaultValue;
    }

    public void Set(int hash, int value, bool okForNotOwner = false)
    {
        _ints[hash] = value;
    }
}

public static class ZDOVars
{
    public static readonly int s_leftBackItem = "LeftBackItem".GetStableHashCode();
    public static readonly int s_rightBackItem = "RightBackItem".GetStableHashCode();
}

public sealed class ZNetView : MonoBehaviour
{
    private ZDO _zdo;
    private bool _owner;

    public void SetZDO(ZDO zdo, bool owner)
    {
        _zdo = zdo;
        _owner = owner;
    }

    public bool IsValid()
    {
        return _zdo != null;
    }

    public bool IsOwner()
    {
        return _owner;
    }

    public ZDO GetZDO()
    {
        return _zdo;
    }
}
