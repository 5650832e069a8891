// Stand-in for the game's Humanoid and Player: the hand and hidden item slots, equipping, hiding and
// showing (hidden items are what the game shows on the back, so their prefab hashes go to the ZDO),
// the hide toggle in Player.Update, and the local player.
using System.Runtime.CompilerServices;
using UnityEngine;

public class Humanoid : MonoBehaviour
{
    public int m_equipEffectCount;
    protected ItemDrop.ItemData m_leftItem;
    protected ItemDrop.ItemData m_rightItem;
    protected ItemDrop.ItemData m_hiddenLeftItem;
    protected ItemDrop.ItemData m_hiddenRightItem;
    private readonly Inventory m_inventory = new Inventory();
    private VisEquipment m_visEquipment;

    public Inventory GetInventory()
    {
        return m_inventory;
    }

    /// <summary>
    /// Shields, bows and left two-handers go to the left hand, the rest to the right; a two-hander
    /// takes both hands.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null || !m_inventory.ContainsItem(item))
        {
            return false;
        }

        ItemDrop.ItemData.ItemType type = item.m_shared.m_itemType;
        if (type == ItemDrop.ItemData.ItemType.Shield || type == ItemDrop.ItemData.ItemType.Bow || type == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft)
        {
            m_leftItem = item;
            if (IsTwoHanded(item) || IsTwoHanded(m_rightItem))
            {
                m_rightItem = null;
            }
        }
        else
        {
            m_rightItem = item;
            if (IsTwoHanded(item) || IsTwoHanded(m_leftItem))
            {
                m_leftItem = null;
            }
        }

        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null)
        {
            return;
        }

        m_leftItem = m_leftItem == item ? null : m_leftItem;
        m_rightItem = m_rightItem == item ? null : m_rightItem;
        m_hiddenLeftItem = m_hiddenLeftItem == item ? null : m_hiddenLeftItem;
        m_hiddenRightItem = m_hiddenRightItem == item ? null : m_hiddenRightItem;
        SetBackItems();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HideHandItems(bool onlyRightHand = false, bool animation = true)
    {
        if (m_leftItem == null && m_rightItem == null)
        {
            return;
        }

        m_hiddenLeftItem = m_leftItem;
        m_hiddenRightItem = m_rightItem;
        m_leftItem = null;
        m_rightItem = null;
        SetBackItems();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void ShowHandItems(bool onlyRightHand, bool animation)
    {
        if (m_hiddenLeftItem == null && m_hiddenRightItem == null)
        {
            return;
        }

        m_leftItem = m_hiddenLeftItem;
        m_rightItem = m_hiddenRightItem;
        m_hiddenLeftItem = null;
        m_hiddenRightItem = null;
        SetBackItems();
    }

    private void Awake()
    {
        m_visEquipment = gameObject.GetComponent<VisEquipment>();
    }

    private void TriggerEquipEffect(ItemDrop.ItemData item)
    {
        m_equipEffectCount++;
    }

    private void SetBackItems()
    {
        ZNetView view = gameObject.GetComponent<ZNetView>();
        if (view != null && view.IsValid() && view.IsOwner())
        {
            view.GetZDO().Set(ZDOVars.s_leftBackItem, PrefabHash(m_hiddenLeftItem), false);
            view.GetZDO().Set(ZDOVars.s_rightBackItem, PrefabHash(m_hiddenRightItem), false);
        }
    }

    private static int PrefabHash(ItemDrop.ItemData item)
    {
        return item == null ? 0 : item.m_dropPrefab.name.GetStableHashCode();
    }

    private static bool IsTwoHanded(ItemDrop.ItemData item)
    {
        return item != null && (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon || item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft);
    }
}

public sealed class Player : Humanoid
{
    public static Player m_localPlayer;
    public bool m_placeMode;
    public bool m_inAttack;
    public bool m_inDodge;
    public bool m_swimming;
    public bool m_onGround = true;

    public bool InPlaceMode()
    {
        return m_placeMode;
    }

    public bool InAttack()
    {
        return m_inAttack;
    }

    public bool InDodge()
    {
        return m_inDodge;
    }

    public bool IsSwimming()
    {
        return m_swimming;
    }

    public bool IsOnGround()
    {
        return m_onGround;
    }

    /// <summary>
    /// The game's own spawn work is not modelled; the plug-in's postfix is what runs here.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
    }

    /// <summary>
    /// The game's hide toggle: a press of Hide puts the hand items away, or takes the hidden ones out.
    /// </summary>
    private void Update()
    {
        if (!ZInput.GetButtonDown("Hide"))
        {
            return;
        }

        if (m_leftItem != null || m_rightItem != null)
        {
            HideHandItems(false, true);
        }
        else
        {
            ShowHandItems(false, true);
        }
    }

    private void OnDestroy()
    {
        if (m_localPlayer == this)
        {
            m_localPlayer = null;
        }
    }
}
