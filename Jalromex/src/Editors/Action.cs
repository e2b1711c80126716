/*
 * Declares a named operation that can be done, undone and redone.
 */
using System;


namespace Jalromex.Editors
{
    interface Action
    {
        string GetName();

        void Do();

        void Undo();

        void Redo();
    }
}
