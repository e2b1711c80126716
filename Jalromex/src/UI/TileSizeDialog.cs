using System;
using System.Drawing;
using Jalromex.Input;

namespace Jalromex.UI
{
    /// <summary>
    /// All of the data to construct a TileSizeDialog.
    /// </summary>    
    public class TileSizeDialogInitData : WindowInitData
    {
        /// <summary>
        /// Index of the layer for which we show the tile size dialog (from 0 to Layers.Count - 1)
        /// </summary>
        public int LayerIndex
        {
            get
            {
                return mLayerIndex;
            }
            set
            {
                mLayerIndex = value;
            }
        }

        /// <summary>
        /// The current width of the tile
        /// </summary>
        public int CurrentWidth
        {
            get
            {
                return mCurrentWidth;
            }
            set
            {
                mCurrentWidth = value;
            }
        }

        /// <summary>
        /// The current height of the tile
        /// </summary>
        public int CurrentHeight
        {
            get
            {
                return mCurrentHeight;
            }
            set
            {
                mCurrentHeight = value;
            }
        }

        /// <summary>
        /// -1 marks a value the caller has not set; the constructor shows it as-is in the title and
        /// the entry boxes.
        /// </summary>
        int mLayerIndex = -1;
        int mCurrentWidth = -1;
        int mCurrentHeight = -1;
    }

    /// <summary>
    /// A dialog to input the size of tiles in a tilesheet.
    /// </summary>    
    public class TileSizeDialog : Window
    {
        public TileSizeDialog(UI ui, Rectangle rect, TileSizeDialogInitData initData)
            : base(ui, rect, initData)
        {
            // This flag is changed on the caller's init data object, after the base constructor
            // has already received it.
            initData.Resizeable = false;
            mData = initData;
            mData.Title = string.Format("Size of tiles in tileset of layer {0}", mData.LayerIndex);

            // Get some sizes
            mTitleBarHeight = ui.Font.LineHeight + 4;
            // The row height is one text line plus the button border on both sides, e.g. line
            // height 14 and border 3 give 20.
            mTextBarHeight = ui.Font.LineHeight + ui.BaseButtonPressedImage.Border * 2;

            // Add text inputs
            CreatePropertyInput(ui, ref mWidthNameWidget, ref mWidthEntryWidget, 10, rect.Size.Width - 70, 30, "Width", mData.CurrentWidth.ToString());
            // The second row sits one row height plus a 10 px gap below the first row at y = 30,
            // e.g. 30 + 20 + 10 = 60.
            CreatePropertyInput(ui, ref mHeightNameWidget, ref mHeightEntryWidget, 10, rect.Size.Width - 70, 30 + mTextBarHeight + 10, "Height", mData.CurrentHeight.ToString());

            ButtonInitData buttonData = new ButtonInitData();
            buttonData.OnReleasedMessage = MessageType.Close;
            buttonData.Name = mData.Name + "Ok";
            buttonData.Parent = this;
            buttonData.Sticky = false;
            buttonData.Text = true;
            buttonData.TextResource = "OK";
            buttonData.Tooltip = "Apply the changes";

            // The OK button is 60 px wide and 8 px taller than a text row.
            int x = 60;
            int y = mTextBarHeight + 8;

            // This centres the button horizontally and places it 5 px above the bottom edge, e.g.
            // a 300 px wide dialog puts it at x = 120.
            Button okButton = new Button(ui, new Rectangle(rect.Size.Width / 2 - x / 2, rect.Size.Height - y - 5, x, y), buttonData);
            AddWidget(okButton);
        }

        /// <summary>
        /// Widget names are the dialog name plus the group name plus a suffix, so the Width and
        /// Height widgets get distinct names.
        /// </summary>
        void CreatePropertyInput(UI ui, ref TextWidget nameWidget, ref TextEntryWidget entryWidget, int x1, int x2, int y, string widgetGroupName, string initialValue)
        {
            // The label keeps the value the dialog opened with, so the user can still see it after
            // editing the entry.
            string tooltip = string.Format("{0} (was {1})", widgetGroupName, initialValue);

            TextWidgetInitData widgetData = new TextWidgetInitData();
            widgetData.Name = mData.Name + widgetGroupName + "Name";
            widgetData.Parent = this;
            widgetData.Tooltip = tooltip;
            Rectangle nameRect = new Rectangle(x1, y, 60, mTextBarHeight + 2);
            nameWidget = new TextWidget(ui, nameRect, widgetData);
            nameWidget.AddString(tooltip);
            AddWidget(nameWidget);

            WidgetInitData textEntryData = new WidgetInitData();
            textEntryData.Name = mData.Name + widgetGroupName + "TextEntry";
            textEntryData.Tooltip = string.Format("Enter the new value for {0}", widgetGroupName);
            textEntryData.Parent = this;
            Rectangle entryRect = new Rectangle(x2, y, 60, mTextBarHeight + 2);
            entryWidget = new TextEntryWidget(ui, entryRect, textEntryData, false, true, false);
            entryWidget.Text = initialValue;
            AddWidget(entryWidget);
        }

        public override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// Handle input and clicks for the window. Passes input onto the mouse and key handlers. Increments window layers and sends the highest window a Clicked message if a click was made.
        /// </summary>
        /// <param name="keys">Keyboard input to be passed down to children</param>
        /// <param name="mouse">Mouse input to be passed down to children</param>
        /// <returns>True if the window handled the input, false otherwise</returns>
        public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            // The children still get the input, but the dialog then reports it handled, so nothing
            // beneath this modal dialog reacts.
            bool handled = base.HandleInput(keys, mouse);

            // Capture all input
            return true;
        }

        /// <summary>
        /// Recieves a message from a child widget.
        /// </summary>
        /// <param name="SourceWidget">The widget sending the message. Will be null for a Close message.</param>
        /// <param name="message">The message being sent</param>
        /// <param name="data1">First user data</param>
        /// <param name="data2">Second user data</param>
        /// <param name="dataObject">Third user data (usually an object)</param>
        /// <returns>Whether or not the message was handled.</returns>        
        public override bool ReceiveMessage(Widget SourceWidget, MessageType message, int data1, int data2, object dataObject)
        {
            // A Close from the OK button only closes the dialog when both entries parse.
            if (message == MessageType.Close)
            {
                try
                {
                    // int.Parse throws on empty, non-numeric or out-of-range text. The empty catch
                    // then keeps the dialog open with nothing sent, and the Close still counts as
                    // handled.
                    Size result = new Size(int.Parse(mWidthEntryWidget.Text), int.Parse(mHeightEntryWidget.Text));
                    // Yes! Send it to the calling window aka our parent
                    Manager.SendMessage(this, null, MessageType.User, (int)Editors.MapEditor.MapEditorMessages.TileSizeEdit, mData.LayerIndex, result);

                    // Close this dialog
                    Manager.RemoveWindow(this);
                }
                catch { }

                return true;
            }
            return base.ReceiveMessage(SourceWidget, message, data1, data2, dataObject);
        }

        #region Private
        int mTitleBarHeight;
        int mTextBarHeight;
        TileSizeDialogInitData mData;
        TextWidget mWidthNameWidget = null;
        TextWidget mHeightNameWidget = null;
        TextEntryWidget mWidthEntryWidget = null;
        TextEntryWidget mHeightEntryWidget = null;
        #endregion
    }
}
