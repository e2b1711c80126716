/*
 * A short hit flash. Start activates it at a point for 0.2 seconds, Update counts the timer down
 * and deactivates it once it goes negative, and Draw renders one animation that all instances
 * share, loaded by the first constructor call.
 */
using Jalromex.Animationery;
using System.Drawing;
using Jalromex.Entities;

namespace rpgcomp
{
    class HitEffect : Entity
    {
        private static Animation mAnimation = null;

        float mTimer = 0;

        public HitEffect(
            int type,
            int id,
            EntityInitialisation initData)
            : base(type, id, initData)
        {
            if (mAnimation == null)
            {
                mAnimation = new Animation();
                mAnimation.Load("resources/animations/smack");
            }
        }

        public void Start(Point point)
        {
            Active = true;
            mTimer = 0.2f;
            X = point.X;
            Y = point.Y;
        }

        public override void Update(float TimeInterval)
        {
            base.Update(TimeInterval);

            // The timer only runs while the effect is active, so an idle effect keeps its last
            // value until Start resets it.
            if (Active)
            {
                mTimer -= TimeInterval;
                if (mTimer < 0)
                    Active = false;
            }
        }

        public override void Draw(int screenX, int screenY, float zoom, Color color)
        {
            mAnimation.DrawScaled(screenX, screenY, zoom, false, color);
        }
    }
}
