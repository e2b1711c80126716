/*
 * A window that shows a list of entities as a grid of sprites and reports a right-clicked one to
 * the window manager. Draw lays the entities out left to right, wrapping rows, and moves each
 * entity to its drawn spot. HandleInput then hit-tests against those same boxes, so clicks match
 * what the last Draw put on screen. The highlighted and selected indices are shared between the
 * two, with -1 meaning none.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Drawing;

using Jalromex.Input;
using Jalromex.UI;
using Jalromex.Entities;

namespace Jalromex.Editors
{
    class MapEditorSpriteWindow : Window
    {
        private List<Entity> mEntities = new List<Entity>();

        /// <summary>
        /// Indices into mEntities, with -1 for none. The highlight is recomputed on each unhandled
        /// input pass, and the selection stays until another right click.
        /// </summary>
        private int mHighlightedEntity = -1;
        private int mSelectedEntity = -1;

        public MapEditorSpriteWindow(UI.UI ui, Rectangle rect, WindowInitData initData)
            : base(ui, rect, initData)
        {
        }

        public void AddEntity(Entity entity)
        {
            mEntities.Add(entity);
        }

        /// <summary>
        /// Right click selects an entity and sends it to the window manager as the SpriteViewer user
        /// message along with the entity.
        /// </summary>
        public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            bool handled = base.HandleInput(keys, mouse);

            if (!handled)
            {
                mHighlightedEntity = -1;

                Rectangle screenRect;
                Rectangle localRect = WorldRect;

                // The loop does not stop on a hit, so when boxes overlap the last containing
                // entity keeps the highlight.
                for (int i = 0; i < mEntities.Count; i++)
                {
                    Entity entity = mEntities[i];
                    screenRect = entity.Box();
                    if (screenRect.Contains(mouse.Position))
                    {
                        mHighlightedEntity = i;
                        if (mouse.RButtonJustPressed)
                        {
                            mSelectedEntity = i;
                            Manager.SendMessage(this, null, MessageType.User, (int)MapEditor.MapEditorMessages.SpriteViewer, 0, mEntities[i]);
                            handled = true;
                        }
                    }
                }
            }

            return handled;
        }

        public override void Draw(Point location, Color color)
        {
            base.Draw(location, color);

            Rectangle rect = GetRelativeRect(location);

            // Layout starts 4 px in and 14 px down inside the window. x grows by each box width
            // and wraps once a box passes a point 8 px short of the right edge.
            int x = 4;
            int y = 14;

            int maxHeight = 0;

            Rectangle entityRect;

            for (int i = 0; i < mEntities.Count; i++)
            {
                Entity entity = mEntities[i];

                entity.X = rect.X + x + entity.Box().Width;
                entity.Y = rect.Y + y + entity.Box().Height;

                entityRect = entity.Box();
                // Row height is the tallest box seen since the last wrap, and it becomes the step
                // down when the row wraps.
                if (entityRect.Height > maxHeight)
                    maxHeight = entityRect.Height;
                // The entity that overflows moves to the new row, box and all.
                if (entityRect.Right > rect.Right - 8)
                {
                    x = 4;
                    y += maxHeight;
                    maxHeight = 0;
                    entity.X = rect.X + x + entity.Box().Width;
                    entity.Y = rect.Y + y + entity.Box().Height;
                    entityRect = entity.Box();
                }

                entity.Draw(rect.X + x + entityRect.Width, rect.Y + y + entityRect.Height, 1f, color);

                if (i == mHighlightedEntity)
                {
                    // The highlight is a half-transparent grey box and the selection an opaque
                    // white one drawn after it, so a highlighted and selected entity shows white.
                    Debugging.VectorRenderer.DrawRectNow(entityRect, Color.FromArgb(128, 128, 128, 128));
                }

                if (i == mSelectedEntity)
                {
                    Debugging.VectorRenderer.DrawRectNow(entityRect, Color.FromArgb(255, 255, 255, 255));
                }

                x += entityRect.Width;
            }
        }
    }
}
