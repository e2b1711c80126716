using System.Linq;
using System.Drawing;
using System.Xml;

namespace Jalromex.Animationery
{
	/// <summary>
	/// What is a frame - a rectangle describing the location within the local texture, and a description of the location on the frame of the center, by which we will figure out our location in world space.
	/// </summary>
	public class Frame
	{
		#region Public Variables

		/// <summary>
		/// Rectangle in the texture which defines this frame in the sheet
		/// </summary>
		public Rectangle	frame = new Rectangle();

		/// <summary>
		/// The location in the frame which defines this frame's center
		/// </summary>
		public Point		handle;

		/// <summary>
		/// How long a frame will stay active for before it is shut down and moved to the next frame.
		/// </summary>
		public int			duration		= 0;

        /// <summary>
        /// Defines this frame's local to local movement (such as when we want to add 'powerslide', 'dig' or 'lunge')
        /// </summary>
        public Rectangle movement = new Rectangle();

		/// <summary>
		/// Sub rectangles of the frame - collision, attack shape, whatever. Change numUtilityRects if you decide you need more.
		/// </summary>
        public Rectangle[] rects = new Rectangle[numUtilityRects];
		/// <summary>
		/// Sets the length of rects and the number of urx/ury/urw/urh attribute groups in the XML;
		/// changing it breaks reading of files saved with a different count.
		/// </summary>
		public static readonly int	numUtilityRects		= 4;

		#endregion Public Variables

		#region Constructor and Destructor

		public Frame()
		{
			for(int i = 0; i < numUtilityRects; i++)
			{
				rects[i].X			= 0;
				rects[i].Y			= 0;
				rects[i].Width		= 0;
				rects[i].Height		= 0;
			}

			// Default display time for a new frame; Deserialise overwrites it.
			duration				= 66;
		}

		#endregion Constructor and Destructor

		#region Member Functions

		/// <summary>
		/// Rectangle and Point are value types, so this copies their values, and the two frames
		/// share no state afterwards.
		/// </summary>
		public void CopyFrom(Frame from)
		{
			frame					= from.frame;
			handle					= from.handle;
			duration				= from.duration;
			movement				= from.movement;

			for(int i = 0; i < numUtilityRects; i++)
			{
				rects[i]			= from.rects[i];
			}
		}

        /// <summary>
        /// Every attribute except vw and vh must be present and must be an integer, or int.Parse
        /// throws. A missing vw or vh keeps the value the frame already had.
        /// </summary>
        public void Deserialise(XmlElement frameElement)
        {
            string readValue;

            readValue = frameElement.GetAttribute("tx");
            frame.X = int.Parse(readValue);

            readValue = frameElement.GetAttribute("ty");
            frame.Y = int.Parse(readValue);

            readValue = frameElement.GetAttribute("tw");
            frame.Width = int.Parse(readValue);

            readValue = frameElement.GetAttribute("th");
            frame.Height = int.Parse(readValue);

            readValue = frameElement.GetAttribute("cx");
            handle.X = int.Parse(readValue);
            readValue = frameElement.GetAttribute("cy");
            handle.Y = int.Parse(readValue);

            readValue = frameElement.GetAttribute("dur");
            duration = int.Parse(readValue);

            readValue = frameElement.GetAttribute("vx");
            movement.X = int.Parse(readValue);

            readValue = frameElement.GetAttribute("vy");
            movement.Y = int.Parse(readValue);

            readValue = frameElement.GetAttribute("vw");
            // GetAttribute returns an empty string for a missing attribute, which is why the width
            // and height here are optional.
            if(readValue != "")
            {
                movement.Width = int.Parse(readValue);
            }

            readValue = frameElement.GetAttribute("vh");
            if(readValue != "")
            {
                movement.Height = int.Parse(readValue);
            }

            for (int i = 0; i < numUtilityRects; i++)
            {
                readValue = frameElement.GetAttribute(string.Format("urx{0}", i));
                rects[i].X = int.Parse(readValue);
                readValue = frameElement.GetAttribute(string.Format("ury{0}", i));
                rects[i].Y = int.Parse(readValue);
                readValue = frameElement.GetAttribute(string.Format("urw{0}", i));
                rects[i].Width = int.Parse(readValue);
                readValue = frameElement.GetAttribute(string.Format("urh{0}", i));
                rects[i].Height = int.Parse(readValue);
            }

        }

		/// <summary>
		/// Appends the frame to the document's root element, so xd must already have a
		/// DocumentElement.
		/// </summary>
		public void Serialise(XmlDocument xd)
		{
			XmlAttribute at			= null;
			XmlElement frameNode	= xd.CreateElement("frame");

			//...and add the values which we want to store to it. incredibly labourious and verbose but hey
			at						= xd.CreateAttribute("tx");
			at.Value				= string.Format("{0}", frame.X);
			frameNode.Attributes.Append(at);

			at						= xd.CreateAttribute("ty");
			at.Value				= string.Format("{0}", frame.Y);
			frameNode.Attributes.Append(at);

			at						= xd.CreateAttribute("tw");
			at.Value				= string.Format("{0}", frame.Width);
			frameNode.Attributes.Append(at);

			at						= xd.CreateAttribute("th");
			at.Value				= string.Format("{0}", frame.Height);
			frameNode.Attributes.Append(at);

			at						= xd.CreateAttribute("cx");
			at.Value				= string.Format("{0}", handle.X);
			frameNode.Attributes.Append(at);

			at						= xd.CreateAttribute("cy");
			at.Value				= string.Format("{0}", handle.Y);
			frameNode.Attributes.Append(at);

			at						= xd.CreateAttribute("dur");
			at.Value				= string.Format("{0}", duration);
			frameNode.Attributes.Append(at);

            at = xd.CreateAttribute("vx");
            at.Value = string.Format("{0}", movement.X);
            frameNode.Attributes.Append(at);

            at = xd.CreateAttribute("vy");
            at.Value = string.Format("{0}", movement.Y);
            frameNode.Attributes.Append(at);

            at = xd.CreateAttribute("vw");
            at.Value = string.Format("{0}", movement.Width);
            frameNode.Attributes.Append(at);

            at = xd.CreateAttribute("vh");
            at.Value = string.Format("{0}", movement.Height);
            frameNode.Attributes.Append(at);

            for (int i = 0; i < numUtilityRects; i++)
            {
                //local to local dimensions of the utility rectangle
                at = xd.CreateAttribute(string.Format("urx{0}", i));
                at.Value = string.Format("{0}", rects[i].X);
                frameNode.Attributes.Append(at);

                at = xd.CreateAttribute(string.Format("ury{0}", i));
                at.Value = string.Format("{0}", rects[i].Y);
                frameNode.Attributes.Append(at);

                at = xd.CreateAttribute(string.Format("urw{0}", i));
                at.Value = string.Format("{0}", rects[i].Width);
                frameNode.Attributes.Append(at);

                at = xd.CreateAttribute(string.Format("urh{0}", i));
                at.Value = string.Format("{0}", rects[i].Height);
                frameNode.Attributes.Append(at);
            }

			//append it to me!
			xd.DocumentElement.AppendChild(frameNode);
		}

		#endregion Member Functions

	}
}
