/*
 * Calls VisEquipment.AttachBackItem by reflection so holster code can spawn a back item from a
 * prefab hash, variant, quality and hand flag; any failure becomes a null result.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace WiresWeaponMaster
{
    internal static class VanillaAttachment
    {
        private static readonly MethodInfo AttachBackItemMethod = AccessTools.Method(typeof(VisEquipment), "AttachBackItem");

        internal static GameObject AttachBackItem(VisEquipment vis, int hash, int variant, bool rightHand, int quality)
        {
            // A zero hash means an empty lane; callers store the null result as no instance.
            if (vis == null || hash == 0 || AttachBackItemMethod == null)
            {
                return null;
            }

            try
            {
                return AttachBackItemMethod.Invoke(vis, new object[] { hash, variant, rightHand, quality }) as GameObject;
            }
            catch (Exception exception)
            {
                // MethodInfo.Invoke wraps exceptions from the called method in
                // TargetInvocationException, so the logged name is usually that wrapper rather
                // than the inner cause.
                Plugin.LogWarning("Vanilla holster attach failed for item " + hash + ": " + exception.GetType().Name);
                return null;
            }
        }
    }
}
