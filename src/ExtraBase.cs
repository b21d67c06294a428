/*
 * Base for extra parts. placeableAsWeapon lets BodySlot accept the part in weapon slots.
 */
using UnityEngine;

public class ExtraBase : Additional
{
    [Header("Extra")]
    public bool placeableAsWeapon;

    protected const byte RPC_USE = 0, RPC_HIT = 5;
}
