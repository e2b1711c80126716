/*
 * A bouncing gold coin. Start places it, gives it a small random drift and an upward kick along a
 * height axis Z, and activates it. Update applies gravity, bounces the coin off the floor and
 * reverses its drift when it collides with walls. PreDraw renders the shadow on the ground, and
 * Draw renders the coin lifted by its height. The six animations are static and shared: the first
 * three are coin art and the last three the matching shadows, so index mAnim + 3 picks a coin's
 * shadow.
 */
using System.Collections.Generic;
using Jalromex.Animationery;
using Jalromex.Entities;
using System.Drawing;

namespace rpgcomp
{
    class Collectable : Dynamic
    {
        public static List<Animation> mAnimations = null;

        int mValue = 0;
        int mAnim = 0;

        private void NewAnim(string file)
        {
            Animation anim = new Animation();
            anim.Load(file);
            mAnimations.Add(anim);
        }

        public Collectable(
            int type,
            int id,
            EI_Dynamic initData)
            : base((char)type, id, initData)
        {
            if (mAnimations == null)
            {
                mAnimations = new List<Animation>();
                NewAnim("resources/animations/gold-1");
                NewAnim("resources/animations/gold-5");
                NewAnim("resources/animations/gold-20");
                NewAnim("resources/animations/gold-1-shadow");
                NewAnim("resources/animations/gold-5-shadow");
                NewAnim("resources/animations/gold-20-shadow");
            }
        }

        public int Value { get { return mValue; } }

        public void Start(Point position, int value)
        {
            mValue = value;
            X = position.X;
            Y = position.Y;
            // Value 5 uses the gold-5 art, value 20 the gold-20 art, any other value gold-1.
            switch (value)
            {
                case 5:
                    mAnim = 1;
                    break;
                case 20:
                    mAnim = 2;
                    break;
                default:
                    mAnim = 0;
                    break;
            }
            mVelocity.X = ((float)Program.mRandom.NextDouble() - 0.5f) * 0.3f;
            mVelocity.Y = ((float)Program.mRandom.NextDouble() - 0.5f) * 0.3f;
            // The upward kick is 80 plus or minus 10, and the X and Y drift each lie within plus
            // or minus 0.15.
            mVelocity.Z = 80 + ((float)Program.mRandom.NextDouble() - 0.5f) * 20;
            Active = true;
        }

        public override void Update(float TimeInterval)
        {
            base.Update(TimeInterval);

            // Gravity lowers the upward speed by 120 units per second on every update.
            mVelocity.Z -= 120 * TimeInterval;
            mPosition.Z += mVelocity.Z * TimeInterval;
            if (mPosition.Z < 0)
            {
                // Only landings faster than 6 units per second downward play the sound, so the
                // small final bounces stay silent.
                if (mVelocity.Z < -6)
                {
                    Program.Instance.PlaySound(7);
                }
                mPosition.Z = 0;
                // A bounce reverses Z at half speed, so landing at -40 rebounds at 20. Horizontal
                // drift is scaled by a random factor from 0.5 to 1.
                mVelocity.Z *= -0.5f;
                mVelocity.X *= (float)Program.mRandom.NextDouble() * 0.5f + 0.5f;
                mVelocity.Y *= (float)Program.mRandom.NextDouble() * 0.5f + 0.5f;
            }
            if (collisionL != CollisionType.None || collisionR != CollisionType.None)
            {
                mVelocity.X *= -0.7f;
            }
            if (collisionU != CollisionType.None || collisionD != CollisionType.None)
            {
                mVelocity.Y *= -0.7f;
            }
        }

        public override void PreDraw(int screenX, int screenY, float zoom, Color color)
        {
            mAnimations[mAnim + 3].DrawScaled(screenX, screenY, zoom, false, color);
        }

        public override void Draw(int screenX, int screenY, float zoom, Color color)
        {
            mAnimations[mAnim].DrawScaled(screenX, screenY - (int)(mPosition.Z * zoom),
                zoom, false, color);
        }

        public bool Available()
        {
            // A coin more than 8 units above the floor cannot be picked up yet.
            return mPosition.Z < 8;
        }

        public void Collect()
        {
            Active = false;
        }
    }
}
