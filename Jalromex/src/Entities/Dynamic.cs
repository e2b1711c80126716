/*
 * Moves an entity with an axis-aligned collision box through a tile layer and, through an optional
 * DynamicCollision, past other entities. Velocity scaled by 60 times the frame interval plus a
 * one-shot push gives the frame's distance. UpdateCollision walks it in one-pixel steps along the
 * larger axis, blocking each axis separately against tile edges and objects. Each call clears and
 * then refills the side flags, touch flags and the collided and touched lists, so callers read
 * them between updates. After SetCollision, the next update first tries to nudge the box out of
 * anything solid.
 */
using System;
using System.Collections.Generic;

using SdlDotNet;
using SdlDotNet.Core;
using SdlDotNet.Audio;
using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Primitives;

using Tao.OpenGl;

using System.Drawing;
using Jalromex.World;

namespace Jalromex.Entities
{
	public class Dynamic : Entity
	{
		/// <summary>
		/// Filled during movement with each object that blocked a sub-step; one object can appear
		/// several times in one update, and the list is cleared at the start of the next.
		/// </summary>
		private List<Dynamic> mCollidedObjects = new List<Dynamic>();
		public List<Dynamic> CollidedWith { get { return mCollidedObjects; } }
		/// <summary>
		/// Filled after movement with objects found one pixel outside the box's corners.
		/// </summary>
		private List<Dynamic> mTouchedObjects = new List<Dynamic>();
		public List<Dynamic> Touching { get { return mTouchedObjects; } }

		private DynamicCollision mDynamicCollision = null;
		public DynamicCollision ObjectCollision { get { return mDynamicCollision; } set { mDynamicCollision = value; } }

		private CollisionFlags mCollisionFlags = CollisionFlags.none;
		public CollisionFlags CollisionFlags { get { return mCollisionFlags; } set { mCollisionFlags = value; } }
		/// <summary>
		/// Passed as the filter to every DynamicCollision query in UpdateCollision.
		/// </summary>
		private CollisionFlags mCollidesWith = CollisionFlags.none;
		public CollisionFlags CollidesWith { get { return mCollidesWith; } set { mCollidesWith = value; } }

		public enum CollisionType
		{
			None,
			Map,
			Object
		}

		public virtual float Friction { get { return 0.85f; } }

		protected GridLayer mLayer;
		public GridLayer Layer { get { return mLayer; } set { mLayer = value; } }

		protected SdlDotNet.Graphics.Surface mSurface = null;

		protected int mSpriteWidth = 32;
		protected int mSpriteHeight = 32;

		/// <summary>
		/// Added to the frame's distance without time scaling; X and Y are reset by each
		/// UpdateCollision, so a push lasts one update.
		/// </summary>
		protected Vector mPush = new Vector(0.0f, 0.0f, 0.0f);
		protected Vector mVelocity = new Vector(0.0f, 0.0f, 0.0f);

		/// <summary>
		/// The box starts as 24x28 with its origin at bottom centre, but the constructor replaces
		/// it with the sprite size.
		/// </summary>
		private int xColSize = 24;
		private int yColSize = 28;

		/// <summary>
		/// Kept equal to width times height by SetCollision; the initial 672 matches the 24x28
		/// defaults.
		/// </summary>
		private int mArea = (28 * 24);

		private int xColOffset = -12;
		private int yColOffset = -28;

		/// <summary>
		/// Set by SetCollision and cleared by the next UpdateCollision, which then runs the unstick
		/// loop once.
		/// </summary>
		private bool mCollisionBoxModified = false;

		private bool mIntersecting = false;
		public bool Intersecting { get { return mIntersecting; } set { mIntersecting = value; } }

		/// <summary>
		/// Side flags say what stopped movement this update (Map or Object); touch flags name a
		/// side then a half, e.g. touchRU is the upper half of the right side and touchUR the right
		/// half of the top.
		/// </summary>
		public CollisionType collisionL = CollisionType.None;
		public CollisionType collisionR = CollisionType.None;
		public CollisionType collisionU = CollisionType.None;
		public CollisionType collisionD = CollisionType.None;
		public CollisionType touchLU = CollisionType.None;
		public CollisionType touchLD = CollisionType.None;
		public CollisionType touchRU = CollisionType.None;
		public CollisionType touchRD = CollisionType.None;
		public CollisionType touchUL = CollisionType.None;
		public CollisionType touchUR = CollisionType.None;
		public CollisionType touchDL = CollisionType.None;
		public CollisionType touchDR = CollisionType.None;

		public Dynamic(char type, int id, EI_Dynamic initData) : base(type, id, initData)
		{
			mSpriteWidth = initData.mWidth;
			mSpriteHeight = initData.mHeight;
			// Anchors the box at the bottom centre of the position: a 32x32 sprite gives offset
			// (-16, -32), so the box spans x-16..x+15 and y-32..y-1, with the position just below
			// its bottom row.
			SetCollision(-mSpriteWidth / 2, -mSpriteHeight, mSpriteWidth, mSpriteHeight);
		}

		public virtual void SetPush(Vector pushVector)
		{
			// Replaces any pending push; ApplyPush adds to it instead. Either way the next
			// UpdateCollision consumes it.
			mPush = pushVector;
		}

		public virtual void ApplyPush(Vector pushVector)
		{
			mPush += pushVector;
		}

		public Vector Velocity { get { return mVelocity; } set { mVelocity = value; } }
		public float VelocityX { get { return mVelocity.X; } set { mVelocity.X = value; } }
		public float VelocityY { get { return mVelocity.Y; } set { mVelocity.Y = value; } }

		public int Area { get { return mArea; } }

		public void SetCollision(Rectangle rect)
		{
			SetCollision(rect.X, rect.Y, rect.Width, rect.Height);
		}

		/// <summary>
		/// Offsets run from the entity position to the box's top-left corner. Also flags the box so
		/// the next update tries to push it out of any solid it now overlaps.
		/// </summary>
		public void SetCollision(int xOffset, int yOffset, int xsize, int ysize)
		{
			mCollisionBoxModified = true;

			xColSize = xsize;
			yColSize = ysize;
			mArea = xColSize * yColSize;
			
			xColOffset = xOffset;
			yColOffset = yOffset;
		}

		public Rectangle CollisionRect
		{
			get
			{
				// Uses the full size; UpdateCollision builds its rectangles one pixel narrower and
				// shorter so that Right and Bottom land on the box's last inside pixel.
				return
					new Rectangle((int)mPosition.X + xColOffset, 
			                      (int)mPosition.Y + yColOffset,
			                      xColSize,
			                      yColSize);
			}
		}

        public override Rectangle Box()
        {
			return CollisionRect;
		}

		public override void UpdateCollision(GridLayer Layer, float TimeInterval)
		{
			// Object checks are skipped entirely when no DynamicCollision has been assigned.
			bool foundCollidable = true;
			DynamicCollision objectCollision = ObjectCollision;
			if (objectCollision == null)
				foundCollidable = false;

			mCollidedObjects.Clear();
			mTouchedObjects.Clear();

			// Velocity counts as pixels per 1/60 s: velocity 2 with TimeInterval 1/60 gives 2
			// pixels, plus the whole push.
			Vector Distance = (mVelocity * 60.0f) * TimeInterval + mPush;
			mPush.X = mPush.Y = 0.0f;

			collisionL = CollisionType.None;
			collisionR = CollisionType.None;
			collisionU = CollisionType.None;
			collisionD = CollisionType.None;
			touchLU = CollisionType.None;
			touchRU = CollisionType.None;
			touchUL = CollisionType.None;
			touchDL = CollisionType.None;
			touchLD = CollisionType.None;
			touchRD = CollisionType.None;
			touchUR = CollisionType.None;
			touchDR = CollisionType.None;

			// For a 24-wide box at offset -12 this makes Left x-12 and Right x+11, so the corner
			// tests below sample pixels inside the box.
			int xColBounds = xColSize - 1;
			int yColBounds = yColSize - 1;

			int numTries = 0;
			int resolveXCount = 0;
			if (mCollisionBoxModified)
			{
				mCollisionBoxModified = false;
				// Corner test loop: up to 32 one-pixel nudges, each chosen from which of the four
				// corner pixels sit in a solid tile or object.
				while (true)
				{
					resolveXCount = 0;

					Rectangle Bounds = new Rectangle((int)(mPosition.X + xColOffset), (int)(mPosition.Y + yColOffset), xColBounds, yColBounds);
					bool xRyT = Layer.IsSolidWorld(Bounds.Right, Bounds.Top, Jalromex.World.LevelTile.SolidEdges.All);
					bool xLyT = Layer.IsSolidWorld(Bounds.Left, Bounds.Top, Jalromex.World.LevelTile.SolidEdges.All);
					bool xRyB = Layer.IsSolidWorld(Bounds.Right, Bounds.Bottom, Jalromex.World.LevelTile.SolidEdges.All);
					bool xLyB = Layer.IsSolidWorld(Bounds.Left, Bounds.Bottom, Jalromex.World.LevelTile.SolidEdges.All);

					if (foundCollidable)
					{
						xRyT |= objectCollision.IsSolidPoint(Bounds.Right, Bounds.Top, this, CollidesWith);
						xLyT |= objectCollision.IsSolidPoint(Bounds.Left, Bounds.Top, this, CollidesWith);
						xRyB |= objectCollision.IsSolidPoint(Bounds.Right, Bounds.Bottom, this, CollidesWith);
						xLyB |= objectCollision.IsSolidPoint(Bounds.Left, Bounds.Bottom, this, CollidesWith);
					}

					if (xRyT) resolveXCount++;
					if (xLyT) resolveXCount++;
					if (xRyB) resolveXCount++;
					if (xLyB) resolveXCount++;

					if (resolveXCount == 4)
					{
						// On bad spawn, player could be fully surrounded by solid -
						//	i'll not bother to work out what to do here, so just break
						break;
					}
					else if (resolveXCount == 3)
					{
						// Exactly one corner is free here, so only one of the four ifs fires and
						// the box moves one pixel diagonally toward it; negative Y moves up.
						int signX = 0;
						int signY = 0;
						// Wedge into squarer spot using the one free spot
						if (!xRyT)
						{
							signX = 1;
							signY = -1;
						}
						if (!xLyT)
						{
							signX = -1;
							signY = -1;
						}
						if (!xRyB)
						{
							signX = 1;
							signY = 1;
						}
						if (!xLyB)
						{
							signX = -1;
							signY = 1;
						}
						mPosition.X += signX;
						mPosition.Y += signY;
					}
					else if (resolveXCount == 2)
					{
						// Try to at least gracefully resolve if they're lined vertically or horizontally
						if (xRyT && xRyB)
						{
							// Both right corners are solid, so step left, away from them; the next
							// three branches mirror this for the left, bottom and top pairs, and a
							// diagonal pair ends the loop.
							mPosition.X -= 1.0f;
						}
						else if (xLyB && xLyT)
						{
							mPosition.X += 1.0f;
						}
						else if (xRyB && xLyB)
						{
							mPosition.Y -= 1.0f;
						}
						else if (xLyT && xRyT)
						{
							mPosition.Y += 1.0f;
						}
						else
						{
							// Nothing to do, we're up shit creek
							break;
						}
					}
					else if (resolveXCount == 1)
					{
						// Exactly one corner is solid, so the box moves one pixel diagonally away
						// from it, e.g. a solid top-right corner gives (-1, +1).
						int signX = 0;
						int signY = 0;
						// Wedge into squarer spot using the one solid spot
						if (xRyT)
						{
							signX = -1;
							signY = 1;
						}
						if (xLyT)
						{
							signX = 1;
							signY = 1;
						}
						if (xRyB)
						{
							signX = -1;
							signY = -1;
						}
						if (xLyB)
						{
							signX = 1;
							signY = -1;
						}
						mPosition.X += signX;
						mPosition.Y += signY;
					}
					else
					{
						// No invalid positions
						break;
					}
					
					numTries++;
					// The cap limits the total shift to 32 pixels on each axis.
					if (numTries >= 32 || resolveXCount == 0) break;
				}
			}

			CollisionType dynCollide;
			bool hitCollidable = false;
			// Step is the trial position and Last the latest position that passed; a blocked axis
			// is rolled back to Last.
			Vector Step = mPosition;
			Vector Last = mPosition;
			Rectangle LastRect = new Rectangle((int)(mPosition.X + xColOffset), (int)(mPosition.Y + yColOffset), xColBounds, yColBounds);
			Rectangle StepRect = LastRect;
			Rectangle LastTile = Layer.WorldToTile(StepRect);
			Rectangle StepTile = LastTile;
			bool xMajor;
			int numSteps;
			// The larger component is the major axis, and ties go to Y; numSteps is its
			// whole-pixel length plus one final partial step.
			if (Math.Abs(Distance.X) > Math.Abs(Distance.Y))
			{
				xMajor = true;
				numSteps = (int)Math.Abs(Distance.X);
			}
			else
			{
				xMajor = false;
				numSteps = (int)Math.Abs(Distance.Y);
			}
			numSteps++;
			// Ratio of minor to major distance, used to size the minor step; it stays 0 when the
			// major distance is about 0.
			float yRatio = 0.0f;
			if (xMajor)
			{
				if (Math.Abs(Distance.X) > 0.0001f)
				{
					yRatio = Math.Abs(Distance.Y / Distance.X);
				}
			}
			else
			{
				if (Math.Abs(Distance.Y) > 0.0001f)
				{
					yRatio = Math.Abs(Distance.X / Distance.Y);
				}
			}
			// Example: Distance (3.5, 1.4) is X-major with 4 steps and ratio 0.4, so stepX is 1
			// and stepY 0.4; the last step scales both by 0.5, giving 3.5 and 1.4 in total. A zero
			// distance still runs one step that moves nothing but still queries objects.
			float stepX = Math.Sign(Distance.X);
			float stepY = Math.Sign(Distance.Y);
			if (xMajor) stepY *= yRatio; else stepX *= yRatio;

			float fix;
			while(numSteps > 0)
			{
				if (numSteps == 1)
				{
					// fix is the major axis's fractional part, made absolute so each step keeps
					// its sign; an exactly whole distance makes the last step zero.
					if (xMajor) fix = Distance.X - (float)Math.Truncate(Distance.X);
					else fix = Distance.Y - (float)Math.Truncate(Distance.Y);
					stepX *= Math.Abs(fix);
					stepY *= Math.Abs(fix);
				}
				// The major axis moves first in each step, and the minor axis is then tried from
				// the already-resolved major position.
				if (xMajor)
				{
					Step.X += stepX;
					StepRect.X = (int)Step.X + xColOffset;
					StepTile = Layer.WorldToTile(StepRect);

					hitCollidable = false;
					dynCollide = CollisionType.None;
					// Tiles are tested only when the box's leading edge enters a new tile column,
					// so walls are checked once per column crossed.
					if ((stepX > 0 && StepTile.Right != LastTile.Right) ||
						(stepX < 0 && StepTile.Left != LastTile.Left))
					{
						// The column tested is the one under the box's right pixel when moving
						// right, or the one just left of its left pixel when moving left, across
						// every tile row the box spans.
						int Edge = stepX > 0 ?	Layer.WorldToTile(StepRect.Right, 0).X :
							Layer.WorldToTile(StepRect.Left - 1, 0).X;
						int Top = Layer.WorldToTile(0, StepRect.Top).Y;
						int Bottom = Layer.WorldToTile(0, StepRect.Bottom).Y;
						for (int i = Top; i <= Bottom; i++)
						{
							// Only the tile edge facing the mover counts: moving right needs a
							// solid Left edge and moving left a solid Right edge, so one-sided
							// tiles can be passed from the other side.
							if ((stepX > 0 &&
									(Layer.GetTile(Edge, i).mSolid & Jalromex.World.LevelTile.SolidEdges.Left) != 0) ||
								(stepX < 0 &&
									(Layer.GetTile(Edge, i).mSolid & Jalromex.World.LevelTile.SolidEdges.Right) != 0))
							{
								hitCollidable = true;
								dynCollide = CollisionType.Map;
							}
						}
					}
					if (foundCollidable)
					{
						// Objects are tested at every sub-step, not just on tile crossings, and an
						// object hit overrides a Map hit in the recorded flag.
						Dynamic cObject = objectCollision.IsSolidRect(StepRect, this, CollidesWith);
						if (cObject != null)
						{
							mCollidedObjects.Add(cObject);
							hitCollidable = true;
							dynCollide = CollisionType.Object;
						}
					}
					if (hitCollidable)
					{
						// Rolls back only this axis and zeroes its step for the rest of the
						// update, so the other axis can keep sliding along the wall.
						Step.X = Last.X;
						StepRect.X = (int)Step.X + xColOffset;
						if (stepX < 0)
						{
							collisionL = dynCollide;
						}
						else
						{
							collisionR = dynCollide;
						}
						stepX = 0.0f;
					}

					Step.Y += stepY;
					StepRect.Y = (int)Step.Y + yColOffset;
					StepTile = Layer.WorldToTile(StepRect);

					hitCollidable = false;
					dynCollide = CollisionType.None;
					// Same test for vertical motion: moving down needs a solid Top edge on the row
					// under the box's bottom pixel, moving up a solid Bottom edge on the row just
					// above.
					if ((stepY > 0 && StepTile.Bottom != LastTile.Bottom) ||
						(stepY < 0 && StepTile.Top != LastTile.Top))
					{
						int Edge = stepY > 0 ?	Layer.WorldToTile(0, StepRect.Bottom).Y :
							Layer.WorldToTile(0, StepRect.Top - 1).Y;
						int LeftSide = Layer.WorldToTile(StepRect.Left, 0).X;
						int RightSide = Layer.WorldToTile(StepRect.Right, 0).X;
						for (int i = LeftSide; i <= RightSide; i++)
						{
							if ((stepY > 0 &&
									(Layer.GetTile(i, Edge).mSolid & Jalromex.World.LevelTile.SolidEdges.Top) != 0) ||
								(stepY < 0 &&
									(Layer.GetTile(i, Edge).mSolid & Jalromex.World.LevelTile.SolidEdges.Bottom) != 0))
							{
								hitCollidable = true;
								dynCollide = CollisionType.Map;
							}
						}
					}
					if (foundCollidable)
					{
						Dynamic cObject = objectCollision.IsSolidRect(StepRect, this, CollidesWith);
						if (cObject != null)
						{
							mCollidedObjects.Add(cObject);
							hitCollidable = true;
							dynCollide = CollisionType.Object;
						}
					}
					if (hitCollidable)
					{
						Step.Y = Last.Y;
						StepRect.Y = (int)Step.Y + yColOffset;
						if (stepY < 0)
						{
							collisionU = dynCollide;
						}
						else
						{
							collisionD = dynCollide;
						}
						stepY = 0.0f;
					}
				}
				else
				{
					// Y-major mirror of the branch above, with the axes tried in the opposite
					// order.
					Step.Y += stepY;
					StepRect.Y = (int)Step.Y + yColOffset;
					StepTile = Layer.WorldToTile(StepRect);

					hitCollidable = false;
					dynCollide = CollisionType.None;

					if ((stepY > 0 && StepTile.Bottom != LastTile.Bottom) ||
						(stepY < 0 && StepTile.Top != LastTile.Top))
					{
						int Edge = stepY > 0 ?	Layer.WorldToTile(0, StepRect.Bottom).Y :
							Layer.WorldToTile(0, StepRect.Top - 1).Y;
						int LeftSide = Layer.WorldToTile(StepRect.Left, 0).X;
						int RightSide = Layer.WorldToTile(StepRect.Right, 0).X;
						for (int i = LeftSide; i <= RightSide; i++)
						{
							if ((stepY > 0 &&
									(Layer.GetTile(i, Edge).mSolid & Jalromex.World.LevelTile.SolidEdges.Top) != 0) ||
								(stepY < 0 &&
									(Layer.GetTile(i, Edge).mSolid & Jalromex.World.LevelTile.SolidEdges.Bottom) != 0))
							{
								hitCollidable = true;
								dynCollide = CollisionType.Map;
							}
						}
					}
					if (foundCollidable)
					{
						Dynamic cObject = objectCollision.IsSolidRect(StepRect, this, CollidesWith);
						if (cObject != null)
						{
							mCollidedObjects.Add(cObject);
							hitCollidable = true;
							dynCollide = CollisionType.Object;
						}
					}
					if (hitCollidable)
					{
						Step.Y = Last.Y;
						StepRect.Y = (int)Step.Y + yColOffset;
						if (stepY < 0)
						{
							collisionU = dynCollide;
						}
						else
						{
							collisionD = dynCollide;
						}
						stepY = 0.0f;
					}

					Step.X += stepX;
					StepRect.X = (int)Step.X + xColOffset;
					StepTile = Layer.WorldToTile(StepRect);

					hitCollidable = false;
					dynCollide = CollisionType.None;
					if ((stepX > 0 && StepTile.Right != LastTile.Right) ||
						(stepX < 0 && StepTile.Left != LastTile.Left))
					{
						int Edge = stepX > 0 ?	Layer.WorldToTile(StepRect.Right, 0).X :
							Layer.WorldToTile(StepRect.Left - 1, 0).X;
						int Top = Layer.WorldToTile(0, StepRect.Top).Y;
						int Bottom = Layer.WorldToTile(0, StepRect.Bottom).Y;
						for (int i = Top; i <= Bottom; i++)
						{
							if ((stepX > 0 &&
									(Layer.GetTile(Edge, i).mSolid & Jalromex.World.LevelTile.SolidEdges.Left) != 0) ||
								(stepX < 0 &&
									(Layer.GetTile(Edge, i).mSolid & Jalromex.World.LevelTile.SolidEdges.Right) != 0))
							{
								hitCollidable = true;
								dynCollide = CollisionType.Map;
							}
						}
					}
					if (foundCollidable)
					{
						Dynamic cObject = objectCollision.IsSolidRect(StepRect, this, CollidesWith);
						if (cObject != null)
						{
							mCollidedObjects.Add(cObject);
							hitCollidable = true;
							dynCollide = CollisionType.Object;
						}
					}
					if (hitCollidable)
					{
						Step.X = Last.X;
						StepRect.X = (int)Step.X + xColOffset;
						if (stepX < 0)
						{
							collisionL = dynCollide;
						}
						else
						{
							collisionR = dynCollide;
						}
						stepX = 0.0f;
					}
				}

				// Last and LastTile advance only after both axes are settled, so the next
				// sub-step's tile-crossing test compares against this step's final box.
				Last = Step;

				LastRect.X = StepRect.X;
				LastRect.Y = StepRect.Y;

				LastTile = StepTile;

				numSteps--;
			}

			// The position is written back only once, after all steps.
			mPosition = Step;

			// Map touch probes are one-pixel strips just outside each side, split into halves at
			// the box centre and tested for the tile edge facing the box; a 24x28 box (rect 23x27)
			// gives halves of 11 and 13 pixels.
			int probeSize = 1;
			Rectangle Col = new Rectangle((int)mPosition.X + xColOffset, (int)mPosition.Y + yColOffset, xColBounds, yColBounds);
			int hWidth = (Col.Width / 2);
			int hHeight = (Col.Height / 2);
			int cenX = Col.Left + hWidth;
			int cenY = Col.Top + hHeight;

			Rectangle probe;
			probe = new Rectangle(Col.Right + probeSize, Col.Top, 1, hHeight);
			if (Layer.IsSolidWorld(probe, LevelTile.SolidEdges.Left)) touchRU = CollisionType.Map;
			probe = new Rectangle(cenX, Col.Top - probeSize, hWidth, 1);
			if (Layer.IsSolidWorld(probe, LevelTile.SolidEdges.Bottom)) touchUR = CollisionType.Map;
			probe = new Rectangle(Col.Right + probeSize, cenY, 1, hHeight);
			if (Layer.IsSolidWorld(probe, LevelTile.SolidEdges.Left)) touchRD = CollisionType.Map;
			probe = new Rectangle(cenX, Col.Bottom + probeSize, hWidth, 1);
			if (Layer.IsSolidWorld(probe, LevelTile.SolidEdges.Top)) touchDR = CollisionType.Map;
			probe = new Rectangle(Col.Left - probeSize, cenY, 1, hHeight);
			if (Layer.IsSolidWorld(probe, LevelTile.SolidEdges.Right)) touchLD = CollisionType.Map;
			probe = new Rectangle(Col.Left, Col.Bottom + probeSize, hWidth, 1);
			if (Layer.IsSolidWorld(probe, LevelTile.SolidEdges.Top)) touchDL = CollisionType.Map;
			probe = new Rectangle(Col.Left - probeSize, Col.Top, 1, hHeight);
			if (Layer.IsSolidWorld(probe, LevelTile.SolidEdges.Right)) touchLU = CollisionType.Map;
			probe = new Rectangle(Col.Left, Col.Top - probeSize, hWidth, 1);
			if (Layer.IsSolidWorld(probe, LevelTile.SolidEdges.Bottom)) touchUL = CollisionType.Map;

			// Object touch probes use single points one pixel outside each corner and replace any
			// Map value from the tile probes; an object covering two points is added to Touching
			// twice.
			if (foundCollidable)
			{
				Dynamic cObject = null;

				Col = new Rectangle((int)mPosition.X + xColOffset, (int)mPosition.Y + yColOffset, xColBounds, yColBounds);
				cObject = objectCollision.GetAtPoint(Col.Right + 1, Col.Top, this, CollidesWith);
				if (cObject != null)
				{
					touchRU = CollisionType.Object;
					mTouchedObjects.Add(cObject);
				}
				cObject = objectCollision.GetAtPoint(Col.Right + 1, Col.Bottom, this, CollidesWith);
				if (cObject != null)
				{
					touchRD = CollisionType.Object;
					mTouchedObjects.Add(cObject);
				}

				cObject = objectCollision.GetAtPoint(Col.Left - 1, Col.Top, this, CollidesWith);
				if (cObject != null)
				{
					touchLU = CollisionType.Object;
					mTouchedObjects.Add(cObject);
				}
				cObject = objectCollision.GetAtPoint(Col.Left - 1, Col.Bottom, this, CollidesWith);
				if (cObject != null)
				{
					touchLD = CollisionType.Object;
					mTouchedObjects.Add(cObject);
				}

				cObject = objectCollision.GetAtPoint(Col.Left, Col.Top - 1, this, CollidesWith);
				if (cObject != null)
				{
					touchUL = CollisionType.Object;
					mTouchedObjects.Add(cObject);
				}
				cObject = objectCollision.GetAtPoint(Col.Right, Col.Top - 1, this, CollidesWith);
				if (cObject != null)
				{
					touchUR = CollisionType.Object;
					mTouchedObjects.Add(cObject);
				}

				cObject = objectCollision.GetAtPoint(Col.Left, Col.Bottom + 1, this, CollidesWith);
				if (cObject != null)
				{
					touchDL = CollisionType.Object;
					mTouchedObjects.Add(cObject);
				}
				cObject = objectCollision.GetAtPoint(Col.Right, Col.Bottom + 1, this, CollidesWith);
				if (cObject != null)
				{
					touchDR = CollisionType.Object;
					mTouchedObjects.Add(cObject);
				}
			}
		}

		/// <summary>
		/// When a surface is set, the collision box is used as the screen rectangle, not the sprite
		/// size. The box's offset from the position is zoomed and placed at screenX/screenY.
		/// </summary>
		public override void Draw(int screenX, int screenY, float zoom, Color color)
		{
			// The destination is the collision box placed and sized by zoom, e.g. at zoom 2 a box
			// starting 16 left of X starts 32 pixels left of screenX; the source is the whole
			// sprite.
			if (mSurface != null)
			{
				Surface Screen = Video.Screen;

				Rectangle SpriteRect = new Rectangle(0, 0, mSpriteWidth, mSpriteHeight);

				Rectangle Box = this.Box();
				Box.X = screenX + (int)((Box.X - X) * zoom);
				Box.Y = screenY + (int)((Box.Y - Y) * zoom);
				Box.Width = (int)(Box.Width * zoom);
				Box.Height = (int)(Box.Height * zoom);
				
				Screen.Blit(mSurface, Box, SpriteRect);
			}
			else
			{
				// Without a surface, the scaled box is outlined in Azure instead.
				Rectangle Box = this.Box();
				Box.X = screenX + (int)((Box.X - X) * zoom);
				Box.Y = screenY + (int)((Box.Y - Y) * zoom);
				Box.Width = (int)(Box.Width * zoom);
				Box.Height = (int)(Box.Height * zoom);

				Jalromex.Debugging.VectorRenderer.DrawRect(Box, Color.Azure);
			}
		}

		public void Despawn()
		{
			// Needs Layer to have been set; removal is handed to the layer, which defers it.
			mLayer.RemoveEntityDeferred(this);
		}
	}
}
