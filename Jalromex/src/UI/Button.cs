/*
 * Gives the UI clickable buttons: WidgetInitData and ButtonInitData carry the settings, and Button
 * keeps them for its whole life. Each frame HandleInput turns left-clicks inside the button into
 * Press and Release, which flip mPressed and send the configured messages through Manager to
 * Parent. Draw then reads mPressed to choose the manager's normal or pressed frame, draws the
 * optional sprite loaded in the constructor, and centres the optional text.
 */
using SdlDotNet.Input;
using Jalromex.Input;
using SdlDotNet.Graphics;
using System.Drawing;
using Jalromex.Drawing;

namespace Jalromex.UI
{
    /// <summary>
    /// Common constructor settings for widgets; Button sends Name and Parent with every message it
    /// raises.
    /// </summary>
    public class WidgetInitData
    {
        private string						mName = null;
        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        private string						mTooltip = null;
        public string Tooltip
        {
            get { return mTooltip; }
            set { mTooltip = value; }
        }

        private Widget						mParent = null;
        public Widget Parent
        {
            get { return mParent; }
            set { mParent = value; }
        }
    }
	/// <summary>
	/// A MessageType of None means the matching Press or Release sends nothing; the message data
	/// values default to -1.
	/// </summary>
	public class ButtonInitData : WidgetInitData
	{
		#region Member Variables

		public bool						Sticky
		{
			get { return mSticky; }
			set { mSticky = value; }
		}
		bool							mSticky = false;

		public bool						Image
		{
			get { return mImage; }
			set { mImage = value; }
		}
		bool							mImage = false;

		public string					ImageResource
		{
			get { return mImageResource; }
			set { mImageResource = value; }
		}
		string							mImageResource = null;

		public bool						Text
		{
			get { return mText; }
			set { mText = value; }
		}
		bool							mText = false;

		public string					TextResource
		{
			get { return mTextResource; }
			set { mTextResource = value; }
		}
		string							mTextResource = null;

		public MessageType				OnReleasedMessage
		{
			get { return mOnReleasedMessage; }
			set { mOnReleasedMessage = value; }
		}
		MessageType mOnReleasedMessage = MessageType.None;


        public int OnReleasedMessageData1
        {
            get { return mOnReleasedMessageData1; }
            set { mOnReleasedMessageData1 = value; }
        }
        int mOnReleasedMessageData1 = -1;


        public int OnReleasedMessageData2
        {
            get { return mOnReleasedMessageData2; }
            set { mOnReleasedMessageData2 = value; }
        }
        int mOnReleasedMessageData2 = -1;


        public int OnPressedMessageData1
        {
            get { return mOnPressedMessageData1; }
            set { mOnPressedMessageData1 = value; }
        }
        int mOnPressedMessageData1 = -1;


        public int OnPressedMessageData2
        {
            get { return mOnPressedMessageData2; }
            set { mOnPressedMessageData2 = value; }
        }
        int mOnPressedMessageData2 = -1;


        public MessageType				OnPressedMessage
		{
			get { return mOnPressedMessage; }
			set { mOnPressedMessage = value; }
		}
		MessageType mOnPressedMessage = MessageType.None;

		#endregion Member Variables
	}

	public class Button : Widget
	{
		#region Accessors
		
		public GLSprite					Sprite
		{
			get { return mSprite; }
		}
		
		public bool						Sticky
		{
			get { return mData.Sticky; }
		}

        #endregion Accessors

        private SdlDotNet.Graphics.Surface mSurface;
        private Jalromex.Drawing.GLSprite mSprite;
        private ButtonInitData mData;

		#region Constructor and Destructor

		public Button(UI manager, Rectangle rect, ButtonInitData initData)
            : base(manager, rect, initData)
        {
            mData = initData;

            // The sprite exists only when Image is set, and Draw touches it only under the same
            // flag.
            if (initData.Image)
            {
                mSurface = new Surface(Program.DataPath + initData.ImageResource);
                mSprite = new GLSprite(mSurface);
            }
		}

		#endregion Constructor and Destructor

		#region Member Functions

		//returns whether we truly 'have focus' - false if you pressed while i was not active
		bool mPressed = false;
		/// <summary>
		/// Set by Press and cleared on the first later frame the left button is not held; while
		/// both hold, input counts as handled.
		/// </summary>
		bool mDebounce = false;
		/// <summary>
		/// Non-sticky: a click inside presses, holding keeps result true, and letting go releases
		/// even if the cursor has left. Sticky: click one presses, letting go only clears
		/// mDebounce, and the next click inside releases and sends OnReleasedMessage.
		/// </summary>
		public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
		{
			bool result					= base.HandleInput(keys, mouse);
	
			if(Contains(mouse.Position))	//just some of it contains the mouse
			{
				if(mouse.LButtonJustPressed)	//just pressed on this frame
				{
					//press
					if(mPressed == false)
					{
						Press();
					
						//we are pressed!
						result			= true;
					}
					else if(mData.Sticky == true && mPressed == true)
					{
						// With the button already pressed, only a sticky one toggles off here;
						// mPressed then being false skips the block below.
						Release();
					}
				}
			}

			if(mPressed == true)
			{
				if(mouse.LButtonHeld && mDebounce == true)
				{
					result = true;
				}
				else
				{
					mDebounce					= false;	//finished debounce button dude x3

					//try to deal with random release when button is not active or debouncing
					if(!mData.Sticky)
					{
						// Non-sticky buttons release as soon as the hold ends, so their released
						// message fires once per click.
						Release();
					}
				}
			}

			return result;
		}

		void Press()
		{
			mPressed						= true;

			if(mData.OnPressedMessage != MessageType.None)
			{
				Manager.SendMessage(this, mData.Parent, mData.OnPressedMessage, mData.OnPressedMessageData1, mData.OnPressedMessageData2, mData.Name);
			}

			mDebounce							= true;
		}

		void Release()
		{
			mPressed						= false;
			
			if(mData.OnReleasedMessage != MessageType.None)
			{
				Manager.SendMessage(this, mData.Parent, mData.OnReleasedMessage, mData.OnReleasedMessageData1, mData.OnReleasedMessageData2, mData.Name);
			}
		}

		//precondition: base relies on this 'drawing' function being here
		public override void Draw(Point location, Color color)
		{
			//local to manager pos - relative to parent screen space
			Point thisPosition			= GetRelativePos(location);
			// Pressed buttons shift their image one pixel down; the text is not moved.
			Point positionOffset		= new Point(0,0);

            Rectangle rect;

			//if we are pressed, draw it
			if(!mPressed)	//draw the button
			{
				// Without the manager's frame image nothing is drawn, sprite and text included.
				if (Manager.BaseButtonImage == null) return;
				// The frame rectangle is LocalRect moved by location, while sprite and text are
				// placed from GetRelativePos.
				rect = LocalRect;
                rect.X += location.X;
                rect.Y += location.Y;
				Manager.BaseButtonImage.DrawInside(rect,
													color);
			}
			else							//draw the button with active frame
			{
				if (Manager.BaseButtonPressedImage == null) return;
				rect = LocalRect;
				rect.X += location.X;
				rect.Y += location.Y;
				Manager.BaseButtonPressedImage.DrawInside(	rect,
															color);
				positionOffset.X		= 0;
				positionOffset.Y		= 1;
			}

			//draw the image if we have one
			if(mData.Image)
			{
				mSprite.Draw(new Point(thisPosition.X + positionOffset.X, thisPosition.Y + positionOffset.Y));
			}

			//print the string
			if(mData.Text)
			{
				// Centring example: Width 80 and a string 40 wide give 40 - 20 = 20; the unpressed
				// image's Border is added too, even when pressed.
				int textOffsetX			= Width / 2;
				textOffsetX				-= Manager.Font.GetStringWidth(mData.TextResource) / 2;

				int textOffsetY			= Height / 2;
				textOffsetY				-= Manager.Font.LineHeight / 2;
				Manager.Font.PrintString(	mData.TextResource,
											thisPosition.X + Manager.BaseButtonImage.Border + textOffsetX,
											thisPosition.Y + Manager.BaseButtonImage.Border + textOffsetY,
											color);
			}
		}

		#endregion Member Functions

	}
}
