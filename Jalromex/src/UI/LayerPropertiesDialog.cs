/*
 * Dialog that lets the user change a map layer's width and height. The constructor builds a label
 * and a text entry for each value, filled with the current size, plus an OK button whose release
 * sends Close to this window. On Close, ReceiveMessage parses both entries, sends the editor a
 * LayerSizeEdit message with the layer index and the new Size, and removes the dialog. If either
 * entry fails to parse as an int, the exception is swallowed and the dialog stays open.
 */
using System;
using Jalromex.Input;
using System.Drawing;
using Jalromex.World;

namespace Jalromex.UI
{
    public class LayerPropertiesDialogInitData : WindowInitData
    {
        /// <summary>
        /// A value of -1 marks a field the caller did not set; it then appears as -1 in the title
        /// or the labels.
        /// </summary>
        private int mLayerIndex = -1;
        public int LayerIndex { get { return mLayerIndex; } set { mLayerIndex = value; } }

        private int mCurrentWidth = -1;
        public int CurrentWidth { get { return mCurrentWidth; } set { mCurrentWidth = value; } }
        
        private int mCurrentHeight = -1;
        public int CurrentHeight { get { return mCurrentHeight; } set { mCurrentHeight = value; } }
    }
    
    public class LayerPropertiesDialog : Window
    {
        int mTitleBarHeight;
        int mTextBarHeight;
        
        LayerPropertiesDialogInitData mData;

        TextWidget mWidthNameWidget = null;
        TextWidget mHeightNameWidget = null;

        TextEntryWidget mWidthEntryWidget = null;
        TextEntryWidget mHeightEntryWidget = null;

        public LayerPropertiesDialog(UI ui, Rectangle rect, LayerPropertiesDialogInitData initData)
            : base(ui, rect, initData)
        {
            initData.Resizeable = false;
            mData = initData;
            mData.Title = string.Format("Properties of layer {0}", mData.LayerIndex);

            mTitleBarHeight = ui.Font.LineHeight + 4;
            // Each entry row is one line of text tall plus the pressed-button image's border on
            // both sides; the row spacing and the OK button's height derive from this.
            mTextBarHeight = ui.Font.LineHeight + ui.BaseButtonPressedImage.Border * 2;

            // Labels sit 10 pixels from the left edge and entries 70 pixels from the right edge;
            // the second row is one row height plus 10 pixels below the first.
            CreatePropertyInput(ui, ref mWidthNameWidget, ref mWidthEntryWidget, 10, rect.Size.Width - 70, 30, "Width", mData.CurrentWidth.ToString());
            CreatePropertyInput(ui, ref mHeightNameWidget, ref mHeightEntryWidget, 10, rect.Size.Width - 70, 30 + mTextBarHeight + 10, "Height", mData.CurrentHeight.ToString());

            ButtonInitData buttonData = new ButtonInitData();
            buttonData.OnReleasedMessage = MessageType.Close;
            buttonData.Name = mData.Name + "Ok";
            buttonData.Parent = this;
            buttonData.Sticky = false;
            buttonData.Text = true;
            buttonData.TextResource = "OK";
            buttonData.Tooltip = "Apply the property changes";

            int buttonWidth = 60;
            int buttonHeight = mTextBarHeight + 8;

            // The OK button is centred horizontally and sits 5 pixels above the dialog's bottom
            // edge.
            Button b = new Button(ui, new Rectangle((rect.Size.Width / 2) - (buttonWidth / 2), rect.Size.Height - buttonHeight - 5, buttonWidth, buttonHeight), buttonData);

            AddWidget(b);
        }

        private void CreatePropertyInput(UI ui, ref TextWidget nameWidget, ref TextEntryWidget entryWidget, int x1, int x2, int y, string widgetGroupName, string initialValue)
        {
            // The label reads like "Width (was 32)" and is also its tooltip; each widget's name
            // joins the dialog name, the group name and a role suffix.
            string nameString = string.Format("{0} (was {1})", widgetGroupName, initialValue);

            #region Name String
            TextWidgetInitData widgetData = new TextWidgetInitData();
            widgetData.Name = mData.Name + widgetGroupName + "Name";
            widgetData.Parent = this;
            widgetData.Tooltip = nameString;

            Rectangle rect = new Rectangle(x1, y, 60, mTextBarHeight + 2);
            nameWidget = new TextWidget(ui, rect, widgetData);
            nameWidget.AddString(nameString);

            AddWidget(nameWidget);
            #endregion
            #region TextEntry
            WidgetInitData textEntryData = new WidgetInitData();
            textEntryData.Name = mData.Name + widgetGroupName + "TextEntry";
            textEntryData.Tooltip = string.Format("Enter the new value for {0}", widgetGroupName);
            textEntryData.Parent = this;

            rect = new Rectangle(x2, y, 60, mTextBarHeight + 2);

            entryWidget = new TextEntryWidget(ui, rect, textEntryData, false, true, false);
            entryWidget.Text = initialValue;
            
            AddWidget(entryWidget);
            #endregion
        }

        public override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// Reports every input as handled, whatever the base class returned.
        /// </summary>
        public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            bool handled = base.HandleInput(keys, mouse);
            
            return true;
        }

        public override bool ReceiveMessage(Widget SourceWidget, MessageType message, int data1, int data2, object dataObject)
        {
            if (message == MessageType.Close)
            {
                try
                {
                    // int.Parse throws on empty, non-numeric or out-of-range text; the catch below
                    // then leaves the dialog open and sends no message.
                    Size s = new Size(int.Parse(mWidthEntryWidget.Text), int.Parse(mHeightEntryWidget.Text));
                    Manager.SendMessage(this, null, MessageType.User, (int)Editors.MapEditor.MapEditorMessages.LayerSizeEdit, mData.LayerIndex, s);
                    Manager.RemoveWindow(this);
                }
                catch { }

                return true;
            }

            return base.ReceiveMessage(SourceWidget, message, data1, data2, dataObject);
        }

    }
}
