/*
 * Holds the data for one level tile: art index, flip and rotation, health, a hit-flash timer, and
 * which edges are solid for physics. TakeHit lowers health and starts the flash that Brightness
 * reports, and Dead becomes true once health reaches zero. Load and Save map the tile to a 'tile'
 * XML element with health in 'h', index in 'i', and a comma-separated 'a' attribute holding flipX,
 * flipY, rotation and solid edges.
 */
using System;
using SdlDotNet.Graphics;
using System.Xml;

namespace Jalromex.World
{
    public class LevelTile
    {
        /// <summary>
        /// The flags combine, so Top | Left is 5, and All is all four edges together.
        /// </summary>
        [Flags]
        public enum SolidEdges : int
        {
            None = 0x0,
            Top = 0x1,
            Bottom = 0x2,
            Left = 0x4,
            Right = 0x8,
            All = 0xf
        }

        public int mIndex = 0; // default tile index
        public int mHealth = 3;

        /// <summary>
        /// Flash state read by Brightness; TakeHit sets it to 2.
        /// </summary>
        public byte mTimer = 0;

        // additional map data for art 
        public bool mFlipX = false;
        public bool mFlipY = false;
        public int mRotation = 0;

        // additional map data for physics
        public SolidEdges mSolid = SolidEdges.None;


        public bool Dead { get { return (mHealth <= 0); } }

        public void Update()
        {
        }

        /// <summary>
        /// Initializes a tile to the specified
        /// values. 
        /// </summary>
        public void Set(int index, bool flipX, bool flipY, int rotationClockwise, SolidEdges solid)
        {
            mSolid = solid;

            mIndex = index;
            // Set always resets health to 3 and clears the flash, whatever the tile held before.
            mHealth = 3;
            mTimer = 0;
            mFlipX = flipX;
            mFlipY = flipY;
            mRotation = rotationClockwise;
        }

        public byte Brightness 
        { 
            get 
            {
                // A value of 2 gives full brightness, 1 gives a dimmer 160, and any other value
                // gives 0.
                if (mTimer == 2)
                    return 255;
                else if (mTimer == 1)
                    return 160;
                else return 0;
            } 
        }

        public void TakeHit()
        {
            // Health can drop below zero; Dead still reports it because it tests <= 0.
            mHealth--;
            mTimer = 2;
        }

        public bool IsEqualTo(LevelTile tile)
        {
            // Compares every stored field except mTimer, so a flashing tile can equal a still one.
            if (mIndex != tile.mIndex)
                return false;
            if (mHealth != tile.mHealth)
                return false;
            if (mFlipX != tile.mFlipX)
                return false;
            if (mFlipY != tile.mFlipY)
                return false;
            if (mRotation != tile.mRotation)
                return false;
            if (mSolid != tile.mSolid)
                return false;

            return true;
        }

        public void Set(LevelTile sourceTile)
        {
            // Copies the same fields that IsEqualTo compares and leaves this tile's mTimer
            // unchanged.
            mIndex = sourceTile.mIndex;
            mHealth = sourceTile.mHealth;
            mFlipX = sourceTile.mFlipX;
            mFlipY = sourceTile.mFlipY;
            mRotation = sourceTile.mRotation;
            mSolid = sourceTile.mSolid;
        }

        public void Load(XmlElement tile)
        {
            // 'h' and 'i' must parse as integers or int.Parse throws; a missing attribute reads as
            // an empty string and also throws.
            mHealth = int.Parse(tile.GetAttribute("h"));
            mIndex = int.Parse(tile.GetAttribute("i"));
            string tileData = tile.GetAttribute("a");
            if (tileData != "")
            {
                string[] tileValues = tileData.Split(',');

                mFlipX = bool.Parse(tileValues[0]);
                mFlipY = bool.Parse(tileValues[1]);
                mRotation = int.Parse(tileValues[2]);

                // The fourth value takes true or false in any case, mapped to All or None, or the
                // integer flag value that Save writes; e.g. '5' means Top and Left.
                if (tileValues[3].ToLower() == "true")
                    mSolid = SolidEdges.All;
                else if (tileValues[3].ToLower() == "false")
                    mSolid = SolidEdges.None;
                else
                {
                    mSolid = (SolidEdges)int.Parse(tileValues[3]);
                }
            }
            else
            {
                mFlipX = false;
                mFlipY = false;
                mRotation = 0;
                // With no 'a' data, a tile whose index is above 0 is solid on all edges, and one
                // at 0 or below is not solid.
                mSolid = mIndex > 0 ? SolidEdges.All : SolidEdges.None;
            }

        }

        public void Save(XmlDocument xd, XmlElement parentNode)
        {
            XmlElement xeTile = xd.CreateElement("tile");

            XmlAttribute health = xd.CreateAttribute("h");
            health.Value = mHealth.ToString();
            xeTile.Attributes.Append(health);

            XmlAttribute index = xd.CreateAttribute("i");
            index.Value = mIndex.ToString();
            xeTile.Attributes.Append(index);

            XmlAttribute adata = xd.CreateAttribute("a");
            // Booleans are written by bool.ToString as 'True' or 'False', which bool.Parse reads
            // back, and solid edges are written as their integer value.
            adata.Value = string.Format("{0},{1},{2},{3}", mFlipX.ToString(), mFlipY.ToString(), mRotation.ToString(), ((int)mSolid).ToString());
            xeTile.Attributes.Append(adata);

            parentNode.AppendChild(xeTile);
        }
    }
}
