// Stand-in for the game's VisEquipment, which builds a character's visible gear: here only the back
// items, each a named copy of an item prefab that the host registered, under this transform.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public sealed class VisEquipment : MonoBehaviour
{
    private static readonly Dictionary<int, GameObject> ItemPrefabs = new Dictionary<int, GameObject>();
    public bool m_isPlayer;
    public bool m_isArmorStand;
    private ZNetView m_nview;

    public static void RegisterItemPrefab(GameObject prefab)
    {
        ItemPrefabs[prefab.name.GetStableHashCode()] = prefab;
    }

    private void Awake()
    {
        m_nview = gameObject.GetComponent<ZNetView>();
    }

    private void Update()
    {
        UpdateEquipmentVisuals();
    }

    /// <summary>
    /// The game's hand and armor visuals are not modelled; the plug-in's postfix is what runs here.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateEquipmentVisuals()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnDisable()
    {
    }

    private GameObject AttachBackItem(int hash, int variant, bool rightHand, int quality)
    {
        GameObject prefab;
        if (!ItemPrefabs.TryGetValue(hash, out prefab))
        {
            return null;
        }

        GameObject instance = new GameObject(prefab.name + " (" + (rightHand ? "right" : "left") + ", variant " + variant + ", quality " + quality + ")");
        instance.transform.SetParent(transform);
        return instance;
    }
}
