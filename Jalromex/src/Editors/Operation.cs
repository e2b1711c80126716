/*
 * Groups editor actions into one undoable step: each action runs as it is added, Redo replays them
 * in order and Undo reverses them back to front.
 */
using System;
using System.Collections.Generic;
using SdlDotNet.Core;

namespace Jalromex.Editors
{
    internal class Operation : Action
    {
        #region Public Interface

        public Operation( string name )
        {
            mName = name;
            mActions = new List<Action>();
        }

        /// <summary>
        /// The action is applied on joining the list, so the caller must not call Do on it again.
        /// </summary>
        public void AddAction( Action action )
        {
            // Execute it
            action.Do();

            // Add it to the list
            mActions.Add( action );
        }

        public void Do()
        {
            int count = mActions.Count;
            for (int i=0; i<count; i++)
            {
                mActions[ i ].Do();
            }
        }

        /// <summary>
        /// Reverse order lets each action undo against the state it left, e.g. a create followed by
        /// a move is undone as the move first, then the create.
        /// </summary>
        public void Undo()
        {
            int count = mActions.Count;
            // Undo in the opposite order to which they were created
            for ( int i = count-1; i >= 0; --i)
            {
                mActions[ i ].Undo();
            }
        }

        public void Redo()
        {
            int count = mActions.Count;
            for (int i=0; i<count; i++)
            {
                mActions[ i ].Redo();
            }
        }

        public string GetName()
        {
            return mName;
        }

        public int Count
        {
            get
            {
                return mActions.Count;
            }
        }

        #endregion Public Interface

        #region Implementation

        List<Action> mActions;
        string mName = "";

        #endregion Implementation
    }
}
