/*
 * Blob is an enemy driven by a timed state machine: 0 idle, 1 wandering, 2 knocked back, 3 winding
 * up and 4 lunging. The first blob constructed loads four animation templates into a static list.
 * Every blob copies those templates and picks a strength from the current dungeon level. Update
 * lowers mStateTimer and, when it expires, chooses the next state and a velocity (xs, ys). Hurt
 * sets state 2 and pushes the blob away from the player. Draw tints the sprite by strength, and
 * Die drops collectibles scaled by GetStrength.
 */
using System;
using System.Collections.Generic;
using Jalromex.Entities;
using Jalromex.Animationery;
using SdlDotNet.Core;
using System.Drawing;
namespace rpgcomp
{
    class Blob : Enemy
    {
        /// <summary>
        /// Picks a new random adjective on every call, so two calls on the same blob can give
        /// different names. Player.Hurt uses the first letter of the result to choose between "a"
        /// and "an".
        /// </summary>
        public override string Name()
        {
            string name = "";

            // mStrength is clamped to 1..4 and mMinLevel is 1, so str is 1..4. For example,
            // mStrength 3 gives str 3 and one of the three adjectives of the third group.
            int str = mStrength - mMinLevel + 1;

            switch (str)
            {
                case 0:
                case 1:
                    switch (Program.mRandom.Next(3))
                    {
                        case 0:
                            name += "tame";
                            break;
                        case 1:
                            name += "meek";
                            break;
                        case 2:
                            name += "basic";
                            break;
                    }
                    break;
                case 2:
                    switch (Program.mRandom.Next(3))
                    {
                        case 0:
                            name += "large";
                            break;
                        case 1:
                            name += "big";
                            break;
                        case 2:
                            name += "gelatinous";
                            break;
                    }
                    break;
                case 3:
                    switch (Program.mRandom.Next(3))
                    {
                        case 0:
                            name += "ill-tempered";
                            break;
                        case 1:
                            name += "foul";
                            break;
                        case 2:
                            name += "stinky";
                            break;
                    }
                    break;
                case 4:
                // Any str above 4 lands here as well.
                default:
                    switch (Program.mRandom.Next(3))
                    {
                        case 0:
                            name += "pestilent";
                            break;
                        case 1:
                            name += "terrible";
                            break;
                        case 2:
                            name += "dreadful";
                            break;
                    }
                    break;
            }

            name += " blob";

            return name;
        }

        /// <summary>
        /// Templates shared by all blobs and loaded only once. Each blob plays its own copies so
        /// that playback positions stay separate. Indices follow the load order in the constructor:
        /// 0 idle, 1 hurt, 2 attack-prepare, 3 attack.
        /// </summary>
        static List<Animation> mRefAnimations = new List<Animation>();

        /// <summary>
        /// 0 idle, 1 wander, 2 knocked back, 3 wind-up, 4 lunge. mStateTimer holds the seconds left
        /// in the current timed state.
        /// </summary>
        int mState = 0;
        float mStateTimer = 0f;

        /// <summary>
        /// Velocity chosen when idle or wind-up ends, and written into mVelocity every frame in
        /// states 1 and 4.
        /// </summary>
        float xs;
        float ys;

        int mAnim = 0;

        List<Animation> mAnimations = new List<Animation>();

        static readonly int mMinLevel = 1;
        static readonly int mMaxLevel = 4;
        int mStrength;

        /// <summary>
        /// Set only after all four templates are loaded, so later blobs skip loading and just copy.
        /// </summary>
        static bool init = false;

        public Blob(char type, int id, EI_Dynamic initData)
            : base(type, id, initData)
        {
            if (!init)
            {
                NewAnim("resources/animations/blob-idle");
                NewAnim("resources/animations/blob-hurt");
                NewAnim("resources/animations/blob-attack-prepare");
                NewAnim("resources/animations/blob-attack");
                init = true;
            }

            for (int i = 0; i < mRefAnimations.Count; ++i)
            {
                Animation a = new Animation();
                a.CopyFrom(mRefAnimations[i]);
                mAnimations.Add(a);
            }

            // Starts at the dungeon level, adds 1 with a 15% chance, then clamps to 1..4. For
            // example, dungeon level 4 with the bump gives 5, which is clamped to 4; dungeon level
            // 0 gives 1.
            int str = Program.Instance.mDungeonLevel;
            if (Program.mRandom.NextDouble() > 0.85)
                str += 1;

            if (str > mMaxLevel)
                str = mMaxLevel;
            if (str < mMinLevel)
                str = mMinLevel;

            mStrength = str;
        }

        private void NewAnim(string file)
        {
            Animation a = new Animation();
            a.Load(file);
            mRefAnimations.Add(a);
        }

        public override void Update(float TimeInterval)
        {
            // Animation.Update takes milliseconds, so a 0.016 s frame becomes 16.
            int time = (int)(TimeInterval * 1000);

            // Runs first so Enemy.Update has already counted down mHurt before state 2 checks it.
            base.Update(TimeInterval);

            // A dead blob slides to a stop, losing 6% of its velocity per frame, and shows the
            // attack-prepare image. Its animation is not advanced, because the animation update
            // sits in the other branch.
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

                mAnim = 2;
            }
            else
            {
                mStateTimer -= TimeInterval;
                switch (mState)
                {
                    case 0:
                        // Idle AI
                        mAnim = 0;
                        mVelocity.X *= 0.6f;
                        mVelocity.Y *= 0.6f;
                        if (mStateTimer < 0)
                        {
                            int str = mStrength - mMinLevel + 1;
                            // Chance to wind up is str/5: 20% at str 1, up to 80% at str 4.
                            // Otherwise the blob wanders.
                            if ((str/5d) > Program.mRandom.NextDouble())
                            {
                                mState = 3;
                                // Wind-up and wandering each last 0.5 to 2.0 seconds.
                                mStateTimer = 0.5f + (float)Program.mRandom.NextDouble() * 1.5f;
                            }
                            else
                            {
                                mState = 1;
                                mStateTimer = 0.5f + (float)Program.mRandom.NextDouble() * 1.5f;
                            }

                            // Only str 3 or 4 can aim at the player, and then only half the time.
                            // Otherwise each axis gets a random speed in [-0.3, 0.3).
                            if (str > 2 && Program.mRandom.NextDouble() > 0.5)
                            {
                                // Wander toward the player
                                SdlDotNet.Core.Vector v = base.Position - Program.Player.Position;
                                // When the blob sits on the player, the vector stays zero, so xs
                                // and ys become 0.
                                if (v.Length > 0)
                                {
                                    v.Normalize();
                                }

                                xs = v.X * -0.5f;
                                ys = v.Y * -0.5f;
                            }
                            else
                            {
                                xs = (float)Program.mRandom.NextDouble() * 0.6f - 0.3f;
                                ys = (float)Program.mRandom.NextDouble() * 0.6f - 0.3f;
                            }
                        }
                        break;
                    case 1:
                        mAnim = 0;

                        // Wander a little
                        if (mStateTimer < 0)
                        {
                            ToIdle();
                        }

                        // Overwrites rather than damps, so the blob moves at a constant speed
                        // until ToIdle.
                        mVelocity.X = xs;
                        mVelocity.Y = ys;
                        break;
                    case 2:
                        mVelocity.X *= 0.8f;
                        mVelocity.Y *= 0.8f;

                        // Knockback lasts as long as Enemy's 0.5 s invulnerability. mAnim is not
                        // set here, so the hurt animation from Hurt keeps playing.
                        if (mHurt <= 0)
                        {
                            ToIdle();
                        }
                        break;
                    case 3:
                        mVelocity.X *= 0.8f;
                        mVelocity.Y *= 0.8f;

                        mAnim = 2;

                        if (mStateTimer < 0)
                        {
                           // The lunge direction is fixed here and does not follow the player
                           // during the lunge.
                           mState = 4;
                            int str = mStrength - mMinLevel + 1;

                           if (str > 2 && Program.mRandom.NextDouble() > 0.5)
                           {
                               // Wander toward the player
                               SdlDotNet.Core.Vector v = base.Position - Program.Player.Position;
                               if (v.Length > 0)
                               {
                                   v.Normalize();
                               }

                               xs = v.X * -0.5f;
                               ys = v.Y * -0.5f;
                           }
                           else
                           {
                               xs = (float)Program.mRandom.NextDouble() * 0.6f - 0.3f;
                               ys = (float)Program.mRandom.NextDouble() * 0.6f - 0.3f;
                           }

                           // Restarts the lunge animation from its start; state 4 ends when it
                           // finishes.
                           mAnimations[3].Reset();
                           mAnimations[3].Playback = Animation.PlaybackType.Forwards;
                        }
                        break;
                    case 4:
                        // Lunge at the player!
                        mAnim = 3;

                        mVelocity.X = xs;
                        mVelocity.Y = ys;

                        // The first rectangle of the current frame is the hitbox, relative to the
                        // blob, so it is shifted by the blob's position.
                        Rectangle attack = mAnimations[mAnim].GetCurrentFrame().rects[0];
                        attack.X += base.X;
                        attack.Y += base.Y;

                        // Player.Hurt makes the player invulnerable for 0.3 s, so one lunge cannot
                        // hit again during that time.
                        if (Program.Player.Vulnerable && Program.Player.Box().IntersectsWith(attack))
                        {
                            Program.Player.Hurt(this);
                        }

                        if (mAnimations[mAnim].IsFinished())
                        {
                            ToIdle();
                        }
                        break;
                }

                mAnimations[mAnim].Update(time);
            }
        }

        private void ToIdle()
        {
            mState = 0;
            // Idle lasts 0.9 to 3.4 seconds before the next choice.
            mStateTimer = 0.9f + (float)Program.mRandom.NextDouble() * 2.5f;
        }

        public override void Draw(int screenX, int screenY, float zoom, Color color)
        {
            int str = mStrength - mMinLevel + 1;

            // Red and blue are divided by str, and green and alpha are kept at full. For example,
            // white at str 2 becomes (127, 255, 127), and at str 4 it becomes (63, 255, 63).
            if (str > 1)
            {
                float red = color.R * (1f / str);
                float green = color.G;
                float blue = color.B * (1f / str);

                color = Color.FromArgb(255, (int)red, (int)green, (int)blue);
            }

            mAnimations[mAnim].DrawScaled(screenX, screenY, zoom, false, color);
        }

        public override void Hurt(int damage, bool critical)
        {
            // The base call may run the overridden Die, but the knockback below still applies to a
            // blob that was just killed.
            base.Hurt(damage, critical);

            mAnim = 1;

            SdlDotNet.Core.Vector v = base.Position - Program.Player.Position;
            // If the blob sits exactly on the player, the vector is zero and is left as it is.
            if (v.Length > 0)
                v.Normalize();

            // Knockback speed is 2.5, or 3.75 on a critical hit.
            float spd = 2.5f;
            if (critical)
                spd *= 1.5f;

            mVelocity.X = v.X * spd;
            mVelocity.Y = v.Y * spd;

            mState = 2;
        }

        public override void Die()
        {
            mStateTimer = 0.1f;

            // Collectibles are spawned before base.Die marks the blob dead.
            Program.Instance.NewCollectibles(GetStrength(), new Point(base.X, base.Y));

            base.Die();
        }

        public override int GetStrength()
        {
            // mStrength 1..4 maps to 1, 3, 4 and 6. Loot, the player's experience and both damage
            // formulas in Player use this value.
            return (int)(mStrength * 1.5f);
        }
    }
}
