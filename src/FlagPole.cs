/*
 * A vehicle part type that adds nothing beyond its Additional base.
 */
using UnityEngine;

public class FlagPole : Additional
{
}
