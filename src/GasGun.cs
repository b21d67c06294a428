/*
 * Declares an ExtraBase subclass that adds no members.
 */
using UnityEngine;
using LitJson;

public class GasGun : ExtraBase
{
    
}
