/*
 * Base for enemies: holds health, a dead flag and a hurt timer, and supplies the default behavior
 * the game calls on each enemy. Hurt subtracts damage, starts the timer and calls Die at zero or
 * below. Update counts the timer down and calls the HurtUpdate hook meanwhile. Vulnerable is false
 * while the timer runs or after death.
 */
using Jalromex;
using Jalromex.Entities;
using Jalromex.Drawing;
using System.Drawing;
using Jalromex.Animationery;

namespace rpgcomp
{
    class Enemy : Jalromex.Entities.Dynamic
    {

        protected bool mDead = false;
        public bool Dead { get { return mDead; } }
        protected float mHurt = 0f;

        public int mHealth = 10;

        /// <summary>
        /// Loaded by the first enemy constructed and shared by all of them; every enemy's PreDraw
        /// draws it.
        /// </summary>
        static Animation mSmallShadow = null;

        public Enemy(char type, int id, EI_Dynamic initData)
            : base(type, id, initData)
        {
            if (mSmallShadow == null)
            {
                mSmallShadow = new Animation();
                mSmallShadow.Load("resources/animations/shadow-small");
            }
        }

        public override void Update(float TimeInterval)
        {
            base.Update(TimeInterval);

            if (mHurt > 0)
            {
                // HurtUpdate runs only on frames where the timer was still positive at the start
                // of the frame.
                mHurt -= TimeInterval;
                HurtUpdate(TimeInterval);
            }
        }

        public override void PreDraw(int screenX, int screenY, float zoom, Color color)
        {
            mSmallShadow.DrawScaled(screenX, screenY, zoom, false, color);
        }

        public override void Draw(int screenX, int screenY, float zoom, Color color)
        {
        }

        public virtual void HurtUpdate(float TimeInterval)
        {
        }

        public virtual bool Vulnerable()
        {
            return (mHurt <= 0 && !mDead);
        }

        /// <summary>
        /// 0.5s of invulnerability after each hit. Death happens at 0 or less, as for the player.
        /// </summary>
        public virtual void Hurt(int damage, bool critical)
        {
            mHurt = 0.5f;

            mHealth -= damage;
            if (mHealth <= 0)
                Die();
        }

        public virtual void Die()
        {
            mDead = true;
        }

        public virtual string Name()
        {
            return "Enemy";
        }

        public virtual int GetStrength()
        {
            return 1;
        }
    }
}
