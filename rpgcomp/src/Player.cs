/*
 * The player character. Each frame while alive, Update picks up gold and heals for gold on tiles
 * of index 8. It then either lets the player knockback decay, runs an attack started with Z, or
 * reads arrow-key movement. Attacks damage every overlapping vulnerable enemy and turn kills into
 * experience and level-ups. Hurt applies enemy damage and knockback and can call Die. After death,
 * the die animation plays and the game-over call follows when it finishes. Animations are static,
 * loaded by the first Player constructed, and selected by index through mAnim.
 */
using System;
using System.Collections.Generic;
using SdlDotNet.Core;
using SdlDotNet.Input;
using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Primitives;
using Jalromex;
using Jalromex.Drawing;
using Jalromex.Entities;
using Jalromex.Animationery;
using Jalromex.Input;
using Jalromex.World;
using System.Drawing;

namespace rpgcomp
{
    class Player : Dynamic
    {

        static Animation mShadow = null;

        /// <summary>
        /// Indices follow the load order: 0/1 idle right/left, 2/3 walk, 4/5 strike start, 6/7
        /// strike, 8 die. Being static, playback state is shared by all Player instances.
        /// </summary>
        static List<Animation> mAnimations = null;

        /// <summary>
        /// Lowered only while standing on a tile of index 8, so it keeps its value elsewhere.
        /// </summary>
        float mHealTimer = 0f;

        int mAnim = 0;

        enum Facing
        {
            Right,
            Left
        }

        Facing mFacing = Facing.Right;

        /// <summary>
        /// True from the Z press until the strike animation finishes; movement input is skipped
        /// meanwhile.
        /// </summary>
        bool mAttack = false;

        float mSpeed = 1.3f;

        public int mLevel = 1;

        public int mExperience = 0;

        public int mNextLevel = 5;

        public int mStrength = 1;

        public int mMaxHealth = 10;

        public int mHealth = 10;

        public int mGold = 0;

        /// <summary>
        /// Toggled on each Draw while hurt, so the red tint shows on every other frame.
        /// </summary>
        bool mFlash = false;

        int mPickupSoundIterator = 1;

        /// <summary>
        /// A hit is critical when NextDouble() exceeds this, so about 10% of hits are critical.
        /// </summary>
        double mCriticalChance = 0.9;

        /// <summary>
        /// Seconds of invulnerability left after being hit; Hurt sets it to 0.3.
        /// </summary>
        float mHurt = 0f;

        bool mDead = false;
        public bool Dead { get { return mDead; } }

        public Player(char type, int id, EI_Dynamic initData)
            : base(type, id, initData)
        {
            if (mAnimations == null)
            {
                mAnimations = new List<Animation>();
                NewAnim("resources/animations/player-right");
                NewAnim("resources/animations/player-left");

                NewAnim("resources/animations/player-right-walk");
                NewAnim("resources/animations/player-left-walk");

                NewAnim("resources/animations/player-right-strike-start");
                NewAnim("resources/animations/player-left-strike-start");

                NewAnim("resources/animations/player-right-strike");
                NewAnim("resources/animations/player-left-strike");

                NewAnim("resources/animations/player-die");
            }

            if (mShadow == null)
            {
                mShadow = new Animation();
                mShadow.Load("resources/animations/shadow-large");
            }
        }

        /// <summary>
        /// mGold, mHealTimer and mPickupSoundIterator are not touched here and keep their values.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            mLevel = 1;
            mExperience = 0;
            mNextLevel = 5;
            mStrength = 1;
            mMaxHealth = 10;
            mHealth = 10;

            mAnim = 0;
            mFacing = Facing.Right;
            mAttack = false;

            mSpeed = 1.3f;
            mFlash = false;
            mHurt = 0f;
            mDead = false;
        }

        private void NewAnim(string file)
        {
           Animation a = new Animation();
           a.Load(file);
           mAnimations.Add(a);
        }

        public override void Update(float TimeInterval)
        {
            // Animations take milliseconds; the attack code may add to this before the animation
            // update at the end.
            int time = (int)(TimeInterval * 1000);

            base.Update(TimeInterval);

            KeyboardStateRecorder keys = Program.Instance.Keyboard;

            if (!mDead)
            {
                foreach (Collectable gold in Program.mGold)
                {
                    if (!gold.Active || !gold.Available())
                        continue;

                    // Each overlapping available coin is collected on the same frame, adding its
                    // Value to mGold.
                    if (gold.Box().IntersectsWith(this.Box()))
                    {
                        mGold += gold.Value;

                        gold.Collect();

                        // Pickup sound
                        Program.Instance.PlaySound(mPickupSoundIterator);
                        // Cycles the pickup sound through indices 1, 2 and 3.
                        mPickupSoundIterator++;
                        if (mPickupSoundIterator > 3)
                            mPickupSoundIterator = 1;
                    }
                }

                if (Program.Instance.mLevel.Grid.Layer(0).GetTileAtWorld(mPosition.X, mPosition.Y).mIndex == 8)
                {
                    mHealTimer -= TimeInterval;

                    if (mHealTimer < 0)
                    {
                        // Adding 0.6 rather than resetting keeps an even 0.6 s cadence. For
                        // example, at dungeon level 5 each tick heals 1 + 5/4 = 2 and costs 6
                        // gold. Nothing happens at full health or with too little gold.
                        mHealTimer += 0.6f;

                        if (mHealth < mMaxHealth)
                        {
                            int amount = (1 + Program.Instance.mDungeonLevel / 4);
                            int cost = Program.Instance.mDungeonLevel + 1;

                            if (mGold >= cost)
                            {
                                mGold -= cost;

                                mHealth += amount;
                                if (mHealth > mMaxHealth)
                                    mHealth = mMaxHealth;

                                Program.Instance.mHitNumbers.Health(amount, new Point(base.X, base.Y - 24));
                                Program.Instance.mHitNumbers.Coin(cost, new Point(base.X, base.Y - 12));

                                Program.Instance.PlaySound(11 + Program.mRandom.Next(3));
                            }
                        }
                    }
                }
            }

            if (mDead)
            {
                mVelocity.X *= 0.3f;
                mVelocity.Y *= 0.3f;

                // Keeps playing the die animation that Die set, until GameOver is called on
                // finish.
                mAnimations[mAnim].Update(time);

                if (mAnimations[mAnim].IsFinished())
                {
                    Program.Instance.GameOver();
                }
            }
            else
            {
                // Were we hurt?
                if (mHurt > 0)
                {
                    // No input is read while mHurt runs; knockback decays by 20% per frame instead
                    // of the normal 40%.
                    mVelocity.X *= 0.8f;
                    mVelocity.Y *= 0.8f;

                    mHurt -= TimeInterval;
                }
                else
                {
                    mVelocity.X *= 0.6f;
                    mVelocity.Y *= 0.6f;
                    
                    // Attack!
                    if (keys.KeyJustPressed(Key.Z))
                    {
                        // A press during strike-start is ignored, but a press during the strike
                        // (6/7) starts a new attack.
                        if (mAnim != 4 && mAnim != 5)
                        {
                            if (mFacing == Facing.Left)
                                mAnim = 5;
                            else
                                mAnim = 4;

                            mAttack = true;

                            // Both facings are reset so the start and strike animations play from
                            // their first frames.
                            mAnimations[4].Reset();
                            mAnimations[4].Playback = Animation.PlaybackType.Forwards;

                            mAnimations[5].Reset();
                            mAnimations[5].Playback = Animation.PlaybackType.Forwards;

                            mAnimations[6].Reset();
                            mAnimations[6].Playback = Animation.PlaybackType.Forwards;

                            mAnimations[7].Reset();
                            mAnimations[7].Playback = Animation.PlaybackType.Forwards;
                        }
                    }
                    else
                    {

                        if (mAttack)
                        {
                            if (mAnim == 5 || mAnim == 4)
                            {
                                // Add a bit to the attack speed
                                time += mLevel;

                                if (mAnimations[mAnim].IsFinished())
                                {
                                    Program.Instance.PlaySound(5);

                                    if (mFacing == Facing.Left)
                                        mAnim = 7;
                                    else
                                        mAnim = 6;
                                }
                            }

                            // Damage is checked once per new frame rather than once per update,
                            // and only frames with a non-zero hitbox width deal damage.
                            if (mAnimations[mAnim].FreshFrame)
                            {
                                if (mAnimations[mAnim].GetCurrentFrame().rects[0].Width > 0)
                                {
                                    Rectangle attack = mAnimations[mAnim].GetCurrentFrame().rects[0];
                                    attack.X += base.X;
                                    attack.Y += base.Y;

                                    float pstr = mStrength;
                                    float pstr2 = mStrength + 1;

                                    bool hit = false;

                                    bool critical = false;

                                    foreach (Enemy enemy in Program.mEnemies)
                                    {
                                        // Enemy.Hurt makes the enemy invulnerable for 0.5 s, so
                                        // the same enemy is not hit again on the next hitbox
                                        // frame.
                                        if (enemy.Active && enemy.Vulnerable() && enemy.Box().IntersectsWith(attack))
                                        {
                                            // Hit them!
                                            bool criticalHit = (Program.mRandom.NextDouble() > mCriticalChance);

                                            hit = true;

                                            float estr = enemy.GetStrength();

                                            // For example, mStrength 1 (pstr 1, pstr2 2) against
                                            // estr 1 gives max 8 and min 2. The range becomes (8 -
                                            // 2) / 2 = 3, so damage is 2 to 4. A critical hit at
                                            // level 1 raises min to 8, so damage is 8 to 10.
                                            int max = (int)(((pstr2 / (estr * estr)) + (pstr2 / estr)) * pstr2);
                                            int min = (int)(((pstr / (estr * estr)) + (pstr / estr)) * pstr);

                                            max -= min;
                                            max /= 2;

                                            if (max < 2)
                                                max = 2;

                                            if (criticalHit)
                                            {
                                                critical = true;

                                                min += 5;
                                                min += mLevel;

                                                Program.Instance.NewHitEffect(new Point(enemy.X, enemy.Y - 18));
                                            }

                                            // Random.Next(max) returns 0..max-1; the floor of 2
                                            // keeps at least two possible values.
                                            int damage = min + Program.mRandom.Next(max);

                                            enemy.Hurt(damage, criticalHit);
                                            Program.Instance.mHitNumbers.NewHitNumber(damage, new Point(enemy.X, enemy.Y - 18));

                                            // They were killed
                                            if (enemy.Dead)
                                            {
                                                // A large gain can pass several thresholds, so
                                                // LevelUp repeats until the experience is below
                                                // mNextLevel.
                                                mExperience += enemy.GetStrength();
                                                while (mExperience >= mNextLevel)
                                                {
                                                    LevelUp();
                                                }
                                            }
                                        }
                                    }

                                    // Hit sounds play once per frame, however many enemies were
                                    // struck.
                                    if (hit)
                                    {
                                        if (critical)
                                        {
                                            Program.Instance.PlaySound(4);
                                        }

                                        Program.Instance.PlaySound(6);
                                    }
                                }
                            }

                            // When the start animation has just finished, mAnim already points at
                            // the strike here, so the attack ends only after the strike animation
                            // finishes too.
                            if (mAnimations[mAnim].IsFinished())
                            {
                                mAttack = false;
                            }
                        }
                        else
                        {
                            // Handle movement input
                            MovementInput(keys);
                        }
                    }
                }

                mAnimations[mAnim].Update(time);
            }
        }

        private void LevelUp()
        {
            mLevel++;
            Program.Instance.mHitNumbers.LevelUp(new Point(base.X, base.Y));
            mExperience -= mNextLevel;
            // Uses the new mLevel. For example, going from level 1 to 2: (int)(5 * 1.5) - 4 + 10 =
            // 13 for the next threshold.
            mNextLevel = (int)(mNextLevel * 1.5f) - (mLevel * 2) + 10;

            mStrength++;

            float oldMaxHealth = mMaxHealth;
            float oldHealth = mHealth;

            mMaxHealth += mLevel;

            // Keeps the health fraction across the max increase. At level 2, 5/10 health with the
            // max rising to 12 becomes 6; the result is truncated.
            float healthPercentage = oldHealth / oldMaxHealth;

            float newHealth = healthPercentage * mMaxHealth;

            mHealth = (int)newHealth;

            Program.Instance.PlaySound(0);
        }

        /// <summary>
        /// Up and down set vertical speed, and right wins over left for horizontal speed and
        /// facing. Velocity is never zeroed here; Update's 0.6 friction slows the player once keys
        /// are released.
        /// </summary>
        private void MovementInput(KeyboardStateRecorder keys)
        {
            if (keys.KeyHeld(Key.UpArrow))
            {
                mVelocity.Y = -mSpeed;
                if (mFacing == Facing.Left)
                    mAnim = 3;
                else
                    mAnim = 2;
            }
            if (keys.KeyHeld(Key.DownArrow))
            {
                mVelocity.Y = mSpeed;
                if (mFacing == Facing.Left)
                    mAnim = 3;
                else
                    mAnim = 2;
            }
            if (keys.KeyHeld(Key.RightArrow))
            {
                mAnim = 2;
                mVelocity.X = mSpeed;
                mFacing = Facing.Right;
            }
            else if (keys.KeyHeld(Key.LeftArrow))
            {
                mAnim = 3;
                mVelocity.X = -mSpeed;
                mFacing = Facing.Left;
            }
            else
            {
                // Shows the idle animation for the current facing only when no arrow key is held.
                if (!(keys.KeyHeld(Key.UpArrow) || keys.KeyHeld(Key.DownArrow)))
                {
                    if (mFacing == Facing.Left)
                        mAnim = 1;
                    else
                        mAnim = 0;
                }
            }
        }

        public override void PreDraw(int screenX, int screenY, float zoom, Color color)
        {
            mShadow.DrawScaled(screenX, screenY, zoom, false, color);
        }

        public override void Draw(int screenX, int screenY, float zoom, Color color)
        {
            if (mHurt > 0)
            {
                if (mFlash)
                {
                    color = Color.Red;
                }
                mFlash = !mFlash;
            }

            mAnimations[mAnim].DrawScaled(screenX, screenY, zoom, false, color);
        }

        public bool Vulnerable
        {
            get
            {
                return (mHurt <= 0 && !Dead);
            }
        }

        public void Hurt(Enemy enemy)
        {
            // Gives the player 0.3 s of invulnerability and knocks them back away from the enemy
            // at speed 2.5.
            mHurt = 0.3f;

            // If the two positions match, the vector has zero length and is left as it is.
            SdlDotNet.Core.Vector v = base.Position - enemy.Position;
            if (v.Length > 0)
                v.Normalize();

            mVelocity.X = v.X * 2.5f;
            mVelocity.Y = v.Y * 2.5f;

            float estr = enemy.GetStrength();
            float pstr = mStrength;

            // The same shape as the attack formula, with the roles swapped. For example, estr 3
            // against pstr 1 gives max 32 and min 12, so the range is (32 - 12) / 2 = 10 and
            // damage is 12 to 21.
            int max = (int)(((estr + 1) / (pstr * pstr) + (estr + 1) / pstr) * (estr + 1));
            int min = (int)((estr / (pstr * pstr) + estr / pstr) * estr);

            max -= min;
            max /= 2;

            if (max < 2)
                max = 2;

            int damage = min + Program.mRandom.Next(max);

            mHealth -= damage;
            // Landing on exactly 0 kills the player too.
            if (mHealth <= 0)
            {
                mHealth = 0;
                Die();

                Program.Instance.mDeadText = "You were killed by a";
                string name = enemy.Name();
                // Adds "n" when the name starts with a lowercase vowel; for example, "an
                // ill-tempered blob" but "a large blob".
                if (name[0] == 'a' || name[0] == 'e' || name[0] == 'i' || name[0] == 'o' || name[0] == 'u')
                    Program.Instance.mDeadText += 'n';
                Program.Instance.mDeadText += ' ';
                Program.Instance.mDeadText += name;
                Program.Instance.mDeadText += '.';
            }

            Program.Instance.mHitNumbers.NewHitNumber(damage, new Point(base.X, base.Y));

            // The extra sound, chosen at random from two, plays only if the player survived; sound
            // 6 plays on every hit.
            if (!Dead)
            {
                if (Program.mRandom.NextDouble() > 0.5)
                {
                    Program.Instance.PlaySound(9);
                }
                else
                {
                    Program.Instance.PlaySound(10);
                }
            }

            Program.Instance.PlaySound(6);
        }

        public void Die()
        {
            mDead = true;
            // Clearing mHurt stops the red flash while the die animation plays.
            mHurt = 0;

            mAnim = 8;

            mAnimations[mAnim].Reset();
            // Update waits for this animation to finish before calling GameOver.
            mAnimations[mAnim].Playback = Animation.PlaybackType.Forwards;

            Program.Instance.PlaySound(8);
        }
    }
}
