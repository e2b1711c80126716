/*
 * Bit flags naming enemy kinds, combined to mark what spawns.
 */
using System;

namespace rpgcomp
{
	[Flags]
	public enum EnemyTypes
	{
		None = 0,
        Blob = 1,
        Goblin = 2
	}
}
