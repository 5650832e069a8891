// Stand-in for the game's items and inventory: an item's type, prefab, variant and quality, and an
// inventory whose every change ends in its private Changed, as the game's does.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class ItemDrop
{
    public sealed class ItemData
    {
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
        public int m_variant;
        public int m_quality = 1;

        public sealed class SharedData
        {
            public ItemType m_itemType;
            public ItemType m_attachOverride;
        }

        public enum ItemType
        {
            None,
            OneHandedWeapon,
            Bow,
            Shield,
            Torch,
            Tool,
            TwoHandedWeapon,
            TwoHandedWeaponLeft,
            Attach_Atgeir
        }
    }
}

public sealed class Inventory
{
    private readonly List<ItemDrop.ItemData> _items = new List<ItemDrop.ItemData>();

    public void AddItem(ItemDrop.ItemData item)
    {
        _items.Add(item);
        Changed(true, false);
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        bool removed = _items.Remove(item);
        Changed(false, removed);
        return removed;
    }

    public bool ContainsItem(ItemDrop.ItemData item)
    {
        return _items.Contains(item);
    }

    /// <summary>
    /// The game's notice that the inventory changed; here only its patches listen.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Changed(bool added, bool removed)
    {
    }
}
