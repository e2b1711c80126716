/*
 * Base editor action holding the level it changes and a display name, with empty Do, Undo and Redo
 * for subclasses to override.
 */
using Jalromex.World;

namespace Jalromex.Editors
{
    class MapEditorAction : Action
    {
        public MapEditorAction(string name, Level level)
        {
            mLevel = level;
            mName = name;
        }

        public virtual void Do()
        {
        }

        public virtual void Undo()
        {
        }

        public virtual void Redo()
        {
        }

        public string GetName()
        {
            return mName;
        }

        protected Level Level
        {
            get
            {
                return mLevel;
            }
        }

        private Level mLevel;
        private string mName = "";
    }
}
