using System;

namespace Jalromex.Entities
{
    /// <summary>
    /// Categories of entity that a given entity can collide with.
    /// </summary>
    [Flags]
    public enum CollisionFlags
    {
        /// <summary>
        /// Bit values combine; zero means the entity collides with nothing.
        /// </summary>
        none = 0,
        player = 1,
        block = 2,
        gold = 4,
        rubble = 8,
    }
}
