/*
 * Maps an item to the holster lane it is shown in, and checks whether its drop prefab has a
 * back-attach point. The lane comes from the attach override when one is set, otherwise from the
 * item type. Unmatched types give None, which callers treat as no lane.
 */
using UnityEngine;

namespace WiresWeaponMaster
{
    internal static class ItemClassifier
    {
        internal static HolsterLane ResolveLane(ItemDrop.ItemData item, bool rightHand)
        {
            // An item without shared data or a drop prefab never gets a lane.
            if (item == null || item.m_shared == null || item.m_dropPrefab == null)
            {
                return HolsterLane.None;
            }

            ItemDrop.ItemData.ItemType type = item.m_shared.m_attachOverride != ItemDrop.ItemData.ItemType.None ?
                item.m_shared.m_attachOverride :
                item.m_shared.m_itemType;

            switch (type)
            {
                case ItemDrop.ItemData.ItemType.Shield:
                    return HolsterLane.Shield;
                case ItemDrop.ItemData.ItemType.Tool:
                    return HolsterLane.Tool;
                case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                    return HolsterLane.Melee;
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                    return HolsterLane.TwoHandedMelee;
                case ItemDrop.ItemData.ItemType.Bow:
                    return HolsterLane.Bow;
                case ItemDrop.ItemData.ItemType.Attach_Atgeir:
                    return HolsterLane.Atgeir;
                case ItemDrop.ItemData.ItemType.Torch:
                    // A torch counts as Melee when held in the right hand and as Tool otherwise,
                    // so the same torch can land in either lane.
                    return rightHand ? HolsterLane.Melee : HolsterLane.Tool;
                default:
                    return HolsterLane.None;
            }
        }

        internal static bool HasHolsterVisual(ItemDrop.ItemData item)
        {
            if (item == null || item.m_dropPrefab == null)
            {
                return false;
            }

            Transform root = item.m_dropPrefab.transform;
            for (int i = 0; i < root.childCount; i++)
            {
                string name = root.GetChild(i).name;
                // Only direct children of the prefab root are checked; deeper attach points are
                // not found.
                if (name == "attach_back" || name == "attach")
                {
                    return true;
                }
            }

            return false;
        }

        internal static bool UsesRightHandForBackAttach(HolsterLane lane)
        {
            // Only the Melee lane passes true as the rightHand argument of the back attach; every
            // other lane passes false.
            return lane == HolsterLane.Melee;
        }
    }
}
