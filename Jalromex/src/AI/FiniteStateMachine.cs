using System;
using System.Collections.Generic;

namespace Jalromex.AI
{
    /// <summary>
    /// Thrown when a transition names a state that was never added.
    /// </summary>
    public class NullFSMStateException : Exception
    {
        public NullFSMStateException()
        {
        }
    }

    /// <summary>
    /// Base class for one state; the machine identifies states by Name, so names must be unique
    /// within a machine.
    /// </summary>
    public abstract class FiniteState
    {
        // The name that will be output to the screen when the editor runs
        public string Name
        {
            get
            {
                return mName;
            }
        }


        public FiniteState( string name )
        {
            mName = name;
        }


        // This function is updated - return a string if you want to make a transition.
        // Return your own state name to bypass the call of OnEnter
        abstract public string Update( float TimeInterval );
        

        // Called when you enter a state
        public virtual void onEnter()
        {
        }


        // Called when you exit a state
        public virtual void onExit()
        {
        }


        // Reset the state to default
        public virtual void Reset()
        {
        }


        // Allow external events to be sent to the state
        public virtual string HandleEvent( string eventName )
        {
            // An empty string means the event causes no transition.
            return "";
        }


        private string mName;
    }


    public class FiniteStateMachine
    {
        public FiniteStateMachine()
        {
        }


        public void Update( float TimeInterval )
        {
            if ( mCurrentState != null )
            {
                string newStateName = mCurrentState.Update(TimeInterval);
                // Any name other than the current one triggers a transition, so Update must return
                // its own name to stay put.
                if ( newStateName != mCurrentState.Name )
                {
                    // This runs the onEnter() function, make sure you dont't set mCurrentState anywhere else
                    Transition( newStateName );
                }
            }
        }


        public bool CheckStateExists( string stateName )
        {
            return mStates.ContainsKey( stateName );
        }


        /// <summary>
        /// onExit runs before the lookup, so an unknown name still calls onExit and then throws,
        /// leaving the old state current but already exited.
        /// </summary>
        public void Transition( string stateName )
        {
            if ( mCurrentState != null )
            {
                // Make a call to onExit for the state about to be vacated
                mCurrentState.onExit();
            }

            FiniteState newState;
            bool result = mStates.TryGetValue( stateName, out newState );

            if ( result )
            {
                mCurrentState = newState;

                // Make a call to onEnter for the state just transition to
                mCurrentState.onEnter();
            }
            else
            {
                // This probably shouldn't happen - dont add states transitions that don't exist
                throw new NullFSMStateException();
            }
        }


        public void AddState( FiniteState newState )
        {
            // Throws if a state with the same name already exists.
            mStates.Add( newState.Name, newState );

            newState.Reset();
        }


        public void AddStateIgnoreNull( FiniteState newState )
        {
            if ( newState != null )
            {
                AddState( newState );
            }
        }


        public void Reset( string initialState )
        {
            foreach ( KeyValuePair<string, FiniteState> kvp in mStates )
            {
                kvp.Value.Reset();
            }

            // An empty name only resets the states and keeps the current state without calling its
            // onEnter again.
            if ( initialState != "" )
            {
                Transition( initialState );
            }
        }


        public string GetCurrentStateName()
        {
            if ( mCurrentState != null )
            {
                return mCurrentState.Name;
            }
            else
            {
                return "";
            }
        }


        public FiniteState GetCurrentState()
        {
            return mCurrentState;
        }


        public void Event( string eventName )
        {
            if ( mCurrentState != null )
            {
                string newStateName = mCurrentState.HandleEvent( eventName );
                // Unlike Update, a returned name equal to the current one still transitions, so
                // onExit and onEnter run again.
                if ( newStateName != "" )
                {
                    Transition( newStateName );
                }
            }
        }


        // Map used to lookup a state with its name
        private Dictionary<string, FiniteState> mStates = new Dictionary<string, FiniteState>();


        FiniteState mCurrentState = null;
    }
}
