/*
 * Carries the damage and impact direction of one hit, defaulting to 1 and NONE.
 */
namespace Jalromex.Entities
{
    public class HitData
    {
        public int mDamage = 1;
        public AI.Utils.Direction mImpactDir = AI.Utils.Direction.NONE;
    }
}
