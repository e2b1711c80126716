/*
 * Defines a rectangular trigger area with an ID, an active flag and a list of actions, each naming
 * an action type and a target ID. Load and Save read and write one "trigger" XML element with ID,
 * rx, ry, rw and rh attributes and one "action" child per action; both are private, so only this
 * class can call them. Intersects and IsInRect test the area with inclusive edges.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

namespace Jalromex.World
{
	public class TriggerAction
	{
		public TriggerActionType	Type				= TriggerActionType.None;
		public int					TargetID			= 0;			// will represent either a switch, door, trap or trigger
	}	// end of class

	public class Trigger
	{

		public int ID
		{
			get { return mID;  }
			set  { mID = value;  }
		}
		public Rectangle Area
		{
			get { return mArea; }
			set { mArea = value; }
		}
		public bool Active
		{
			get { return mActive; }
			set { mActive = value; }
		}

		Rectangle mArea		= new Rectangle();
		int mID				= 0;
		bool mActive		= true;
		/// <summary>
		/// A public list, so callers can add or remove actions directly as well as through
		/// AddAction.
		/// </summary>
		public List<TriggerAction> Actions	= new List<TriggerAction>();

		private void Load(XmlElement item)
		{
			ID					= int.Parse(item.GetAttribute("ID"));
			mArea				= new Rectangle(
				int.Parse(item.GetAttribute("rx")),
				int.Parse(item.GetAttribute("ry")),
				int.Parse(item.GetAttribute("rw")),
				int.Parse(item.GetAttribute("rh"))
				);
			// Clearing first makes a reload replace the existing actions instead of adding to
			// them.
			Actions.Clear();
			XmlNodeList children	= item.ChildNodes;
			// Every child node is cast to XmlElement and read as an action with integer "type" and
			// "target" attributes.
			foreach(XmlElement child in children)
			{
				TriggerAction action	= new TriggerAction();
				action.Type			= (TriggerActionType)
					int.Parse(child.GetAttribute("type"));
				action.TargetID		= int.Parse(child.GetAttribute("target"));
				Actions.Add(action);
			} // end of for each
		} // end of Load() method

		private void Save(XmlDocument xd, XmlNode triggers)
		{
			XmlElement trigger	= xd.CreateElement("trigger");
			XmlAttribute attr	= xd.CreateAttribute("ID");
			attr.Value			= string.Format("{0}",ID);
			trigger.Attributes.Append(attr);
			attr				= xd.CreateAttribute("rx");
			attr.Value			= string.Format("{0}",Area.X);
			trigger.Attributes.Append(attr);
			attr				= xd.CreateAttribute("ry");
			attr.Value			= string.Format("{0}",Area.Y);
			trigger.Attributes.Append(attr);
			attr				= xd.CreateAttribute("rw");
			attr.Value			= string.Format("{0}",Area.Width);
			trigger.Attributes.Append(attr);
			attr				= xd.CreateAttribute("rh");
			attr.Value			= string.Format("{0}",Area.Height);
			trigger.Attributes.Append(attr);
			foreach(TriggerAction action in Actions)
			{
				XmlElement act	= xd.CreateElement("action");
				attr				= xd.CreateAttribute("type");
				attr.Value			= string.Format("{0}",(int) action.Type);
				act.Attributes.Append(attr);
				attr				= xd.CreateAttribute("target");
				attr.Value			= string.Format("{0}",action.TargetID);
				act.Attributes.Append(attr);
				trigger.AppendChild(act);
			} // end of for each
			triggers.AppendChild(trigger);
		} // end of Save() method

		public bool Intersects(Rectangle rect)
		{
			// Edges are inclusive and Rectangle.Bottom and Right are Y+Height and X+Width, so
			// touching counts. For an area (0,0,10,10), a rectangle whose top is 10 intersects.
			if  ( (rect.Bottom >= Area.Top) && (rect.Top <= Area.Bottom)
				&& (rect.Left <= Area.Right) && (rect.Right >= Area.Left) ) return true;
			return false;
		} // end of Intersects() method

		public bool IsInRect(int x, int y)
		{
			// Inclusive on all sides, so for an area (0,0,10,10) the point (10,10) counts as
			// inside.
			if  ( (x >= Area.Left) && (x <= Area.Right)
				&& (y >= Area.Top) && (y <= Area.Bottom) ) return true;
			return false;
		} // end of IsInRect() method

		/// <summary>
		/// Flips the active state and returns the new value.
		/// </summary>
		public bool Toggle()
		{
			if (mActive)
			{
				Deactivate();
			}
			else
			{
				Activate();
			}
			return mActive;
		} // end of Toggle() method
		public void Activate()
		{
			mActive		= true;
		} // end of Activate() method
		public void Deactivate()
		{
			mActive		= false;
		} // end of Deactivate() method

		public void AddAction(TriggerActionType type, int TargetID)
		{
			TriggerAction action	= new TriggerAction();
			action.Type			= type;
			action.TargetID		= TargetID;
			Actions.Add(action);
		} // end of AddAction() method

	} // end of class
} // end of namespace
