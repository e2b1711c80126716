/*
 * Creation settings for a text widget: the base widget settings plus a FillWindow flag, which is
 * false unless set.
 */
using Jalromex.Drawing;

namespace Jalromex.UI
{
    public class TextWidgetInitData : WidgetInitData
    {
        public bool FillWindow 
        { 
            get 
            { 
                return mFillWindow; 
            } 
            set 
            { 
                mFillWindow = value; 
            } 
        }
        private bool mFillWindow = false;
        
        public TextWidgetInitData() : base() { }
    }
}
