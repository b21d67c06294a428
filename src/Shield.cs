/*
 * Adds nothing to Additional; every behavior and field is inherited.
 */
using UnityEngine;

public class Shield : Additional
{
}
