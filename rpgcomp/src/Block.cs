/*
 * Draws a wall block using one animation that every Block shares; the first constructor call loads
 * it from disk and later blocks reuse it.
 */
using System.Drawing;
using Jalromex.Entities;
using Jalromex.Animationery;

namespace rpgcomp
{
    class Block : Entity
    {
        public static Animation mAnimation = null;

        public Block(
            int type, 
            int id, 
            EntityInitialisation initData)
            : base(type, id, initData)
        {
            // Only the first Block reads the file.
            if (mAnimation == null)
            {
                mAnimation = new Animation();
                mAnimation.Load("resources/animations/block");
            }
        }

        public override void Draw(int screenX, int screenY, float zoom, Color color)
        {
            mAnimation.DrawScaled(screenX, screenY, zoom, false, color);
        }
    }
}
