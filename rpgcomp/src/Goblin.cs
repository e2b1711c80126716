/*
 * A goblin enemy driven by a timed state machine with four states: idle lookout, wandering,
 * wind-up and strike. Animations are loaded once into a static reference list, and each goblin
 * copies them so that it keeps its own frame position. The constructor sets strength from the
 * dungeon level, sometimes one higher and clamped to 7 to 120, and derives health from it.
 * Strength also picks the name prefix, deepens the red tint and sets the value passed on death.
 * Hurt knocks the goblin away from the player, and a dead goblin slides to a stop.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Jalromex.Entities;
using Jalromex.Animationery;
using SdlDotNet.Core;

namespace rpgcomp
{
    class Goblin : Enemy
    {
        // referenced only to keep memory usage minimum
        static List<Animation> mRefAnimations = new List<Animation>();
        // your strength level range
        static int mMinLevel = 7;
        static int mMaxLevel = 120;
        static bool init = false;

        int mStrength;
        bool FacingRight = false;

        float xs, ys;
        int mState = 0;
        float mStateTimer = 0;
        /// <summary>
        /// These are per-instance copies of the reference animations, indexed 0 blink, 1 walk, 2
        /// strike start, 3 strike and 4 dead, matching mAnim.
        /// </summary>
        List<Animation> mAnimations = new List<Animation>();
        bool mFlash = false;
        int mAnim = 0;

        /// <summary>
        /// A sight box 24 wide and 8 tall is checked in the idle state; the player entering it
        /// starts an attack.
        /// </summary>
        Rectangle mDetectRect = new Rectangle(0, 0, 24, 8);

        public Goblin(
            char type,
            int id,
            EI_Dynamic initData)
            : base(type, id, initData)
        {
            if (!init)
            {
                NewAnim("resources/animations/goblin-blink");
                NewAnim("resources/animations/goblin-walk");
                NewAnim("resources/animations/goblin-strike-start");
                NewAnim("resources/animations/goblin-strike");
                NewAnim("resources/animations/goblin-dead");
                init = true;
            }
            for (int i = 0; i < mRefAnimations.Count; i++)
            {
                Animation anim = new Animation();
                anim.CopyFrom(mRefAnimations[i]);
                mAnimations.Add(anim);
            }
            // strength
            int level = Program.Instance.mDungeonLevel;
            // Fifteen percent of goblins are one level stronger. At dungeon level 3, strength
            // clamps to 7 and health is 10 + 9 = 19; at level 20, health is 10 + 26 = 36.
            if (Program.mRandom.NextDouble() > 0.85)
                level++;
            if (level > mMaxLevel)
                level = mMaxLevel;
            if (level < mMinLevel)
                level = mMinLevel;
            mStrength = level;
            mHealth = 10 + (int)(level * 1.3f);
        }

        public override string Name()
        {
            bool suppressPostName = false;
            string name = "";

            // Strength 7 maps to 1, and everything from 4 up uses the strongest names. The prefix
            // is drawn again on every call, so repeated calls can give different names, and only
            // the master prefix is followed by the word goblin among the strongest names.
            int croppedStrength = mStrength - mMinLevel + 1;

            switch (croppedStrength)
            {
                case 0:
                case 1:
                    switch (Program.mRandom.Next(3))
                    {
                        case 0:
                            name += "pathetic";
                            break;
                        case 1:
                            name += "lame";
                            break;
                        case 2:
                            name += "wounded";
                            break;
                    }
                    break;
                case 2:
                    switch (Program.mRandom.Next(3))
                    {
                        case 0:
                            name += "mad";
                            break;
                        case 1:
                            name += "crazy";
                            break;
                        case 2:
                            name += "cantankerous ;)";
                            break;
                    }
                    break;
                case 3:
                    switch (Program.mRandom.Next(3))
                    {
                        case 0:
                            name += "fierce";
                            break;
                        case 1:
                            name += "rabid";
                            break;
                        case 2:
                            name += "evil";
                            break;
                    }
                    break;
                case 4:
                default:
                    switch (Program.mRandom.Next(3))
                    {
                        case 0:
                            name += "master";
                            break;
                        case 1:
                            suppressPostName = true;
                            name += "goblin torturer";
                            break;
                        case 2:
                            suppressPostName = true;
                            name += "goblin butcher";
                            break;
                    }
                    break;
            }

            if (!suppressPostName)
            {
                name += " goblin";
            }

            return name;
        }

        private void NewAnim(string file)
        {
            Animation anim = new Animation();
            anim.Load(file);
            mRefAnimations.Add(anim);
        }

        public override void Update(float TimeInterval)
        {
            // Animations advance in milliseconds while the physics uses seconds, so 0.016 becomes
            // 16.
            int interval = (int)(TimeInterval * 1000);
            base.Update(TimeInterval);

            // turn around if necessary
            if (mVelocity.X > 0.1f)
                FacingRight = true;
            else if (mVelocity.X < -0.1f)
                FacingRight = false;
            // Facing only changes when X speed goes beyond 0.1 either way. A dead goblin loses 6
            // percent of its speed per update and shows the death animation, which this method no
            // longer advances.
            if (mDead)
            {
                if (mVelocity.Length > 0.1f)
                {
                    mStateTimer -= TimeInterval;
                    if (mStateTimer <= 0)
                    {
                        mStateTimer += 0.1f;
                    }
                }

                mVelocity.X *= 0.94f;
                mVelocity.Y *= 0.94f;

                mAnim = 4;
            }
            else
            {
                mStateTimer -= TimeInterval;
                switch (mState)
                {
                    case 0: // walking to look out
                        mAnim = 0;
                        // Idle damps speed by 0.6 per update. When its timer runs out, the goblin
                        // wanders for 0.5 to 2 seconds at a random speed of up to 0.3 on each
                        // axis.
                        mVelocity.X *= 0.6f;
                        mVelocity.Y *= 0.6f;
                        if (mStateTimer < 0)
                        {
                            mState = 1;
                            mStateTimer = 0.5f + (float)Program.mRandom.NextDouble() * 1.5f;
                            xs = (float)Program.mRandom.NextDouble() * 0.6f - 0.3f;
                            ys = (float)Program.mRandom.NextDouble() * 0.6f - 0.3f;
                        }

                        // Facing left, the box spans the 24 pixels left of X; facing right, the 24
                        // to its right; its top is 8 above Y. A sighting overrides a wander choice
                        // made earlier in the same update and gives a 1.5 second wind-up.
                        mDetectRect.X = X;
                        if (!FacingRight)
                            mDetectRect.X -= mDetectRect.Width;
                        mDetectRect.Y = Y - 8;

                        if (Program.Player.Box().IntersectsWith(mDetectRect))
                        {
                            mState = 2;
                            mStateTimer = 1.5f;
                        }

                        break;

                    case 1: // walking normally
                        mAnim = 1;
                        if (mStateTimer < 0)
                        {
                            ToIdle();
                        }
                        // Wander speed is reapplied on every update, overriding knockback, even on
                        // the update that returns to idle.
                        mVelocity.X = xs;
                        mVelocity.Y = ys;
                        break;

                    case 2: // starting to attack
                        mAnim = 2;
                        mVelocity.X *= 0.2f;
                        mVelocity.Y *= 0.2f;
                        if (mStateTimer < 0)
                        {
                            mState = 3;
                            // The strike restarts; it does not loop, so IsFinished can end the
                            // attack.
                            mAnimations[3].Reset();
                            mAnimations[3].Playback = Animation.PlaybackType.Forwards;
                        }
                        break;

                    case 3: // attacking
                        mAnim = 3;
                        mVelocity.X *= 0.2f;
                        mVelocity.Y *= 0.2f;

                        // The hit box is the first rectangle of the current strike frame, relative
                        // to the goblin. Facing right, it is mirrored about X, so a rectangle at X
                        // -20 with width 10 becomes X 10.
                        Rectangle loc = mAnimations[mAnim].GetCurrentFrame().rects[0];
                        if (FacingRight)
                        {
                            loc.X = -loc.Left;
                            loc.X -= loc.Width;
                        }
                        loc.X += X;
                        loc.Y += Y;
                        // The player is hurt on every update while vulnerable and inside the box,
                        // and the strike returns to idle once its animation finishes.
                        if (Program.Player.Vulnerable && Program.Player.Box().IntersectsWith(loc))
                        {
                            Program.Player.Hurt(this);
                        }
                        if (mAnimations[mAnim].IsFinished())
                        {
                            ToIdle();
                        }
                        break;
                }
                mAnimations[mAnim].Update(interval);
            }
        }

        private void ToIdle()
        {
            mState = 0;
            // Idle lasts from 0.9 to 3.4 seconds.
            mStateTimer = 0.9f + (float)Program.mRandom.NextDouble() * 2.5f;
        }

        public override void Draw(int screenX, int screenY, float zoom, Color color)
        {
            // While hurt, the red tint toggles on every draw, which makes the goblin flash.
            if (mHurt > 0)
            {
                if (mFlash)
                {
                    color = Color.Red;
                }
                mFlash = !mFlash;
            }

            int croppedStrength = mStrength - mMinLevel + 1;
            // Stronger goblins are drawn redder: green and blue are scaled by 1 / (cropped
            // strength + 1), so strength 9 (cropped 3) keeps a quarter of them, and alpha is
            // forced to 255.
            if (croppedStrength > 1)
            {
                float minDecrease = 1f / (croppedStrength + 1);
                float red = color.R;
                float green = color.G*minDecrease;
                float blue = color.B*minDecrease;
                color = Color.FromArgb(255, (int)red, (int)green, (int)blue);
            }

            mAnimations[mAnim].DrawScaled(
                screenX,
                screenY,
                zoom,
                FacingRight,
                color);
        }

        public override void Hurt(int damage, bool critical)
        {
            base.Hurt(damage, critical);

            // Knockback points from the player to the goblin at speed 2.5, or 3.75 for a critical
            // hit; if both share a position the direction stays zero and there is no push.
            Vector dir = Position - Program.Player.Position;
            if (dir.Length > 0)
                dir.Normalize();
            float impulse = 2.5f;
            if (critical)
                impulse *= 1.5f;

            mVelocity.X = dir.X * impulse;
            mVelocity.Y = dir.Y * impulse;
        }

        public override void Die()
        {
            // Passes GetStrength and the goblin's position to NewCollectibles before the base
            // death handling.
            mStateTimer = 0.1f;
            Program.Instance.NewCollectibles(GetStrength(),
                new Point(X, Y));
            base.Die();
        }

        public override int GetStrength()
        {
            // Strength 7 reports 10, since 10.5 is truncated, and strength 20 reports 30.
            return (int)(mStrength * 1.5f);
        }
    }
}
