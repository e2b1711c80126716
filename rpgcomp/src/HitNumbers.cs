/*
 * A fixed pool of 64 floating text entries used for damage, healing, gold and level-up messages.
 * Each request method takes the first entry whose timer has run out and gives it one second of
 * life through NewText. If all 64 are busy, the request is dropped. Update and Draw touch only
 * live entries; each entry rises one unit per update for ten updates, then stays put until it
 * expires. Draw centres the text on its point with Program's hit-number font, prefixed by inline
 * font codes chosen by type.
 */
using Jalromex.Animationery;
using Jalromex.Drawing;
using System.Drawing;

namespace rpgcomp
{
    class HitNumber
    {
        /// <summary>
        /// World position; Draw multiplies it by zoom.
        /// </summary>
        public Point mPosition;
        /// <summary>
        /// Seconds left to show. A value above 0 means the entry is live, and 0 or less frees the
        /// slot for reuse.
        /// </summary>
        public float mTimer;
        public string mAmount;
        public int upcount = 0;

        public TextType mType = TextType.Hit;

        public void Update(float time)
        {
            mTimer -= time;

            // Counts calls rather than time, so the total rise is 10 units at any frame rate, but
            // how fast it rises depends on the frame rate.
            if (upcount++ < 10)
            {
                mPosition.Y -= 1;
            }
        }

        public void Draw(float zoom)
        {
            // The string width is scaled by zoom and halved below, so the text is centred on
            // mPosition.X.
            int offsetX = (int)(Program.Instance.mHitNumbersFont.GetStringWidth(mAmount) * zoom);

            BitmapFont font = Program.Instance.mHitNumbersFont;

           int screenX = (int)(mPosition.X * zoom) - (offsetX / 2);
           // Lifts the text by one line height above the position before scaling.
           int screenY = (int)((mPosition.Y-font.LineHeight) * zoom);

           // Each type prefixes its own font codes; the White color argument is the same in every
           // case.
           switch (mType)
           {
               case TextType.Hit:
                   font.PrintString("{J1}{cff0000}" + mAmount, screenX, screenY, System.Drawing.Color.White, true, zoom);
                   break;
               case TextType.LevelUp:
                   font.PrintString("{cffffff}" + mAmount, screenX, screenY, System.Drawing.Color.White, true, zoom);
                   break;
               case TextType.Health:
                   font.PrintString("{c00aaff}" + mAmount, screenX, screenY, System.Drawing.Color.White, true, zoom);
                   break;
               case TextType.Coin:
                   font.PrintString("{cffbb00}" + mAmount, screenX, screenY, System.Drawing.Color.White, true, zoom);
                   break;
           }
        }
    }

    class HitNumbers
    {
        /// <summary>
        /// Allocated in full by the constructor and never resized.
        /// </summary>
        public HitNumber[] mHitNumbers = new HitNumber[64];

        public HitNumbers()
        {
            for (int i = 0; i < mHitNumbers.Length; ++i)
            {
                mHitNumbers[i] = new HitNumber();
            }
        }

        public void Update(float TimeInterval)
        {
            foreach (HitNumber hn in mHitNumbers)
            {
                if (hn.mTimer > 0)
                {
                    hn.Update(TimeInterval);
                }
            }
        }

        public void Draw(float zoom)
        {
            foreach (HitNumber hn in mHitNumbers)
            {
                if (hn.mTimer > 0)
                {
                    hn.Draw(zoom);
                }
            }
        }

        public void Health(int amount, Point position)
        {
            foreach (HitNumber hn in mHitNumbers)
            {
                if (hn.mTimer <= 0)
                {
                    NewText("+" + amount.ToString(), position, hn, TextType.Health);
                    return;
                }
            }
        }

        public void Coin(int amount, Point position)
        {
           foreach (HitNumber hn in mHitNumbers)
           {
               if (hn.mTimer <= 0)
               {
                   // Shown with a minus sign; Player uses it for gold spent on healing.
                   NewText("-" + amount.ToString(), position, hn, TextType.Coin);
                   return;
               }
           }
        }

        public void LevelUp(Point position)
        {
            foreach (HitNumber hn in mHitNumbers)
            {
                if (hn.mTimer <= 0)
                {
                    NewText("Level Up!", position, hn, TextType.LevelUp);
                    return;
                }
            }
        }
        
        public void NewHitNumber(int amount, Point position)
        {
            foreach (HitNumber hn in mHitNumbers)
            {
                if (hn.mTimer <= 0)
                {
                    NewText(amount.ToString(), position, hn, TextType.Hit);
                    return;
                }
            }
        }

        private void NewText(string amount, Point position, HitNumber hn, TextType type)
        {
            hn.mType = type;
            // A one-second lifetime; upcount is reset so a reused slot rises again from its new
            // position.
            hn.mTimer = 1f;
            hn.mPosition = position;
            hn.mAmount = amount;
            hn.upcount = 0;
        }
    }
}
