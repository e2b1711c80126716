using System;
using System.Collections.Generic;

namespace Jalromex.Editors
{
	/// <summary>
	/// Groups actions into named operations for undo and redo. Only one operation can be open at a
	/// time.
	/// </summary>
	class ActionManager
	{
		public void StartNewOperation(string name)
		{
			if (mPendingOperation != null)
			{
				throw new Exception("Nested operations are currently unsupported.");
			}
			// The ID keeps rising across operations, and Clear resets it. It prefixes the name,
			// for example "3: Move".
			mOperationLevel++;
			mOperationID++;
			mPendingOperation	= new Operation(string.Format("{0}: {1}",mOperationID,name));
		} // end of StartNewOperation() mehtod

		public void EndCurrentOperation()
		{
			if (mPendingOperation==null)
			{
				throw new Exception("Trying to end an operation without first starting one.");
			}
			mOperationLevel--;
			// The level cannot exceed 1, because StartNewOperation throws when an operation is
			// already open.
			if (mOperationLevel!=0)
			{
				throw new Exception("Nested operations are currently unsupported.");
			}
			if (mPendingOperation.Count==0)
			{
				// empty operations will not be added
				mPendingOperation	= null;
				return;
			}
			// finished
			mUndoList.Add(mPendingOperation);
			// every time we create a new op the redo list is cleared
			mRedoList.Clear();
			mPendingOperation	= null;
		} // end of EndCurrentOperation() mehtod

		public bool OperationPending { get { return mOperationLevel>0; } }

		public void AddAction(Action action)
		{
			if (mPendingOperation==null)
			{
				// auto begin/end operation
				StartNewOperation(action.GetName());
				mPendingOperation.AddAction(action);
				EndCurrentOperation();
				return;
			}
			mPendingOperation.AddAction(action);
		} // end of AddAction() mehtod

		public void Undo()
		{
			// Undo and redo are ignored while an operation is open, so a half-built group is never
			// reversed.
			if (mPendingOperation!=null)
			{
				return;
			}
			// if we have something on the undo list..
			int numOpsToUndo	= mUndoList.Count;
			if (numOpsToUndo > 0)
			{
				// undo the last operation
				Operation op	= mUndoList[numOpsToUndo-1];
				op.Undo();
				// Add it to the redo list
				mRedoList.Add(op);
				// and remove it from the undo
				mUndoList.Remove(op);
			}
		} // end of Undo() mehtod

		public void Redo()
		{
			if (mPendingOperation!=null)
			{
				return;
			}
			// if we have something on the Redo list..
			int numOpsToRedo	= mRedoList.Count;
			if (numOpsToRedo > 0)
			{
				// Redo the last operation
				Operation op	= mRedoList[numOpsToRedo-1];
				op.Redo();
				// Add it to the Undo list
				mUndoList.Add(op);
				// and remove it from the Redo
				mRedoList.Remove(op);
			}
		} // end of Redo() mehtod
		
		public int NumUndoOperations { get { return mUndoList.Count; } }
		public int NumRedoOperations { get { return mRedoList.Count; } }

		public string GetUndoOpName(int historylevel)
		{
			// Index 0 is the oldest entry. Out-of-range requests return an empty string instead of
			// throwing.
			if (historylevel<0 || historylevel>=mUndoList.Count) return "";
			return mUndoList[historylevel].GetName();
		} // end of GetUndoOpName() mehtod

		public string GetRedoOpName(int historylevel)
		{
			if (historylevel<0 || historylevel>=mRedoList.Count) return "";
			return mRedoList[historylevel].GetName();
		} // end of GetRedoOpName() mehtod

		public void Clear()
		{
			mRedoList.Clear();
			mUndoList.Clear();
			mOperationID		= 0;
			mPendingOperation	= null;
			mOperationLevel		= 0;
		} // end of Clear() mehtod

		List<Operation>		mUndoList			= new List< Operation> ();
		List<Operation>		mRedoList			= new List< Operation>();
		int mOperationID						= 0;
		Operation mPendingOperation				= null;
		int mOperationLevel						= 0;
	} // end of class
} // end of namespace
