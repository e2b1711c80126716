using System.Drawing;
using SdlDotNet.Input;

using Jalromex.Drawing;

namespace Jalromex.UI.Legacy
{
    /// <summary>
    /// A file list with a filename box under it; clicking a file copies its name into the box,
    /// and clicking a folder its displayed name.
    /// </summary>
    public class FileDialog : FileList
    {
        TextEntryDialog mTextEntryDialog = new TextEntryDialog("file:", true, true, true);

        public FileDialog(string path, string mask, GraphicBox box, BitmapFont font, Rectangle dimensions, string scrollBarFileName)
            : base(path, mask, box, font, dimensions, scrollBarFileName)
        {
        }

        public override void Update()
        {
            base.Update();

            if (mSelected != -1)
            {
                // A file's full name, not its shortened row.
                mTextEntryDialog.Result = mResult ?? mDisplayList[mSelected];
            }
        }

        public override void Draw()
        {
            base.Draw();
            
            // Placed below the list, two border widths down, with room for the title and the
            // entered text.
            mTextEntryDialog.Draw(mBackgroundBox, mFont, new Rectangle(mDimensions.Left, mDimensions.Bottom + mBackgroundBox.Border * 2,
                mDimensions.Width, mFont.LineHeight * 2 + mBackgroundBox.Border));
        }
    }
}
