/*
 * Keeps a list of collidable Dynamic objects and answers overlap questions about them.
 * UpdateDynamicCollision sets each object's Intersecting flag from a pairwise test, while the
 * query methods test a rectangle, a point or a line of points against the list. Each test skips
 * inactive objects, and the queries also skip those whose CollisionFlags share no bit with the
 * requested mask.
 */
using System.Collections.Generic;
using System.Drawing;
using Tao.OpenGl;
using System;
using SdlDotNet.Core;

namespace Jalromex.Entities
{
    public class DynamicCollision
    {
        List<Dynamic> mObjects = new List<Dynamic>();

        public void Clear()
        {
            mObjects.Clear();
        }

        /// <summary>
        /// Sets the object's back-reference to this set before listing it; RemoveDynamic clears it
        /// again.
        /// </summary>
        public void AddDynamic(Dynamic obj)
        {
            obj.ObjectCollision = this;
            mObjects.Add(obj);
        }

        public void RemoveDynamic(Dynamic obj)
        {
            obj.ObjectCollision = null;
            mObjects.Remove(obj);
        }

        public void RemoveAllDeactivatedOfType(int type)
        {
            // Walks backwards so removing an entry does not shift an unvisited one into the
            // current index.
            for (int i = mObjects.Count - 1; i >= 0; i--)
            {
                Dynamic entRef = mObjects[i];
                if (entRef.Type == type && !entRef.Active)
                {
                    RemoveDynamic(entRef);
                }
            }
        }

		/// <summary>
		/// Marks every active pair that overlaps; every flag is cleared before any pair is tested.
		/// </summary>
		public void UpdateDynamicCollision( float TimeInterval )
		{
			Dynamic obj1;
			Dynamic obj2;

			int count = mObjects.Count;

			// Cleared first, so a flag set by an earlier pair is not lost, and the last object's
			// flag clears too.
			for (int i=0; i<count; i++)
				mObjects[i].Intersecting = false;

			// Each unordered pair is tested once because j starts after i; four objects give six
			// pairs.
			for (int i=0; i<count-1; i++)
			{
				obj1 = mObjects[i];

				if ( !obj1.Active )
				{
				}
				else
				{
					for (int j = i + 1; j < count; j++)
					{
						obj2 = mObjects[ j ];

						if ( !obj2.Active )
						{
						}
						else
						{
							// Check if they are to interact (and in both directions)
							if ( ( obj1.CollisionFlags & obj2.CollidesWith ) == 0 ) continue;
							// A pair counts only when each side's CollisionFlags share a bit with
							// the other's CollidesWith; if only one direction matches, neither
							// flag is set.
							if ( ( obj2.CollisionFlags & obj1.CollidesWith ) == 0 ) continue;

							if ( obj1.Intersects( obj2 ) )
							{
								obj1.Intersecting = true;
								obj2.Intersecting = true;
							}
						}
					}
				}
            }
		}

        /// <summary>
        /// Returns the first match in list order whose area overlaps rect, or null.
        /// </summary>
        public Dynamic IsSolidRect(Rectangle rect, Dynamic objectToIgnore, CollisionFlags colType)
        {
            foreach (Dynamic entRef in mObjects)
            {
				if ( !entRef.Active )
				{
					continue;
				}

				if ( entRef == objectToIgnore )
                {
                    continue;
                }

				if ( ( entRef.CollisionFlags & colType ) == 0 )
				{
					continue;
				}

				if ( entRef.Intersects( rect ) ) 
					return entRef;
            }

            return null;
        }

        /// <summary>
        /// Same filters as IsSolidRect, but only reports whether any object covers the point.
        /// </summary>
        public bool IsSolidPoint(Vector position, Dynamic objectToIgnore, CollisionFlags colType)
        {
			foreach (Dynamic objRef in mObjects)
			{
				if ( !objRef.Active )
				{
					continue;
				}

				if ( ( objRef.CollisionFlags & colType ) == 0 )
				{
					continue;
				}

				if ( objRef == objectToIgnore )
				{
					continue;
				}

				if (objRef.Intersects(position))
				    return true;
            }

            return false;
        }

        public bool IsSolidPoint(int x, int y, Dynamic objectToIgnore, CollisionFlags colType)
        {
			Vector pos = new Vector(x,y,0);
			return IsSolidPoint(pos,objectToIgnore, colType);
        }

        /// <summary>
        /// Like IsSolidPoint, but returns the first object found, or null.
        /// </summary>
        public Dynamic GetAtPoint(int x, int y, Dynamic objectToIgnore, CollisionFlags colType)
        {
            Vector pos = new Vector(x, y, 0);

            foreach (Dynamic objRef in mObjects)
            {
				if ( !objRef.Active )
				{
					continue;
				}

				if ( ( objRef.CollisionFlags & colType ) == 0 )
				{
					continue;
				}

				if ( objRef == objectToIgnore )
                {
                    continue;
                }

				if (objRef.Intersects(pos))
					return objRef;
            }

            return null;
        }

        // Vertical line test

        public int TestCollisionLineV(int x, int ystart, int yend, Dynamic objectToIgnore, CollisionFlags colType)
        {
			// Scans y from ystart to yend inclusive and returns the first solid one; with no hit
			// it returns yend, so a hit at yend looks the same, and ystart > yend returns yend at
			// once.
			for ( int i=ystart; i<=yend; i++)
			{
				if (IsSolidPoint(x,  i,  objectToIgnore,  colType ))
					return i;
			}
            return yend;
        }

		// Horizontal line test

		public int TestCollisionLineH(int y, int xstart, int xend, Dynamic objectToIgnore, CollisionFlags colType)
        {
			// Same scan along x at row y.
			for ( int i=xstart; i<=xend; i++)
			{
				if (IsSolidPoint( i,  y,  objectToIgnore,  colType ))
					return i;
			}
            return xend;
        }

        private void ForceDynamicsApart(Dynamic obj1, Dynamic obj2)
        {
            // Calculate the areas of the entities
            float Area1 = obj1.Area * obj1.Area;
            float Area2 = obj2.Area * obj2.Area;

            float Speed = 0.5f;

            Vector Direction = obj1.Position - obj2.Position;
            {
                if (Direction.Length > 0.01f)
                {
                    Direction.Normalize();

                    Vector Force = Direction * Speed;
                    Vector Force2 = Direction * -Speed;

                    if (obj1.Y < obj2.Y)
                        obj1.SetPush(Force);
                    else
                        obj2.SetPush(Force2);
                }
            }
        }
	}
}
