using System.Collections;
using SdlDotNet.Graphics;
using System.Drawing;
using Jalromex;
using Jalromex.Drawing;
using System.Xml;

namespace Jalromex.Animationery
{
	/// <summary>
	/// Frame-based sprite animation: frames play in order for their own durations, and each frame
	/// is drawn from one texture through a GLSprite.
	/// </summary>
	public class Animation
	{
		private string mAnimationName;
		private string mTextureFileName;


		public bool FreshFrame
		{ get { return mFreshFrame; } }
		// COPY FROM

		public void CopyFrom(Animation animation)
		{
			// Assigns the reference, so both animations share one frame list, surface and sprite.
			// Adding or deleting frames on either one changes the other.
			mAnimationName	= animation.mAnimationName;
			mFrames			= animation.mFrames;
			mSurface		= animation.mSurface;
			mSprite			= animation.mSprite;
			mTextureFileName	= animation.mTextureFileName;
			// Internal stuff
			mFrameTimer	= animation.mFrameTimer;
			mDuration	= animation.mDuration;
			mLooping	= animation.mLooping;
			mNumLoops	= animation.mNumLoops;
			mCurrentFrame	= animation.mCurrentFrame;
			mPlaybackType	= animation.mPlaybackType;
			mFreshFrame	= animation.mFreshFrame;
		}

		// FILE MANIPULATION

		public void Load(string FileNameRelativePath)
			{
			// Frames from a previous load would pile up without this. The frames are added back
			// below through AddFrame, so loading leaves the current frame on the last one.
			mFrames.Clear();
			// Save strips ".xml" and adds it back later, so the name is accepted with or without
			// the extension.
			if (!FileNameRelativePath.EndsWith(".xml")) FileNameRelativePath += ".xml";
			XmlDocument xd	= new XmlDocument();
			// Every path is resolved against Program.DataPath, both here and for the texture named
			// inside the file.
			xd.Load(Program.DataPath+FileNameRelativePath.Replace('\\', System.IO.Path.DirectorySeparatorChar));
			XmlNodeList list;
			list	= xd.GetElementsByTagName("animation");
			foreach(XmlElement item in list)
				{
				// If the file has several elements of one tag, the last one wins for the name, the
				// texture and the settings.
				mAnimationName	= item.GetAttribute("name");
				} // end of for each
			list	= xd.GetElementsByTagName("texture");
			foreach(XmlElement item in list)
				{
				mTextureFileName	= item.GetAttribute("name");
				mSurface			= new Surface(Program.DataPath+mTextureFileName);
				mSprite				= new GLSprite(mSurface);
				} // end of for each
			list	= xd.GetElementsByTagName("settings");
			foreach(XmlElement item in list)
				{
				// bool.Parse and int.Parse throw on a missing attribute, because GetAttribute
				// returns an empty string for it.
				mLooping	= bool.Parse(item.GetAttribute("looping"));
				mNumLoops	= int.Parse(item.GetAttribute("numloops"));
				} // end of for each
			list	= xd.GetElementsByTagName("frame");
			foreach(XmlElement item in list)
				{
				Frame frame		= new Frame();
				frame.Deserialise(item);
				AddFrame(frame);
				} // end of for each
			} // end of Load() method

		public void Save(string FileNameRelativePath)
			{
			// The name must be bare here, without ".xml", because the last path segment becomes
			// the animation's name attribute. For example, "anims\\hero.xml" gives the name
			// "hero".
			if (FileNameRelativePath.EndsWith(".xml")) FileNameRelativePath	= FileNameRelativePath.Remove(FileNameRelativePath.Length-4);
			XmlDocument xd = new XmlDocument();
			XmlAttribute attr = null;
			xd.AppendChild(xd.CreateXmlDeclaration("1.0","",""));
			XmlElement animation	= xd.CreateElement("animation");
			xd.AppendChild(animation);
			attr	= xd.CreateAttribute("name");
			// Only backslashes are split on, so a path written with '/' keeps its folders in the
			// name.
			string[] splitFilename	= FileNameRelativePath.Split('\\');
			attr.Value	= splitFilename[splitFilename.Length-1];
			xd.DocumentElement.Attributes.Append(attr);
			FileNameRelativePath	= FileNameRelativePath + ".xml";
			// FRAMES
			foreach(Frame frame in mFrames)
				{
				// Each frame appends its own element. Load finds frames by tag anywhere in the
				// document, so where they sit does not matter on reload.
				frame.Serialise(xd);
				} // end of for each
			// TEXTURE
			XmlElement texture = xd.CreateElement("texture");
			animation.AppendChild(texture);
			attr	= xd.CreateAttribute("name");
			attr.Value	= mTextureFileName;
			texture.Attributes.Append(attr);
			// SETTINGS
			XmlElement settings = xd.CreateElement("settings");
			animation.AppendChild(settings);
			attr	= xd.CreateAttribute("looping");
			attr.Value	= mLooping.ToString();
			settings.Attributes.Append(attr);
			attr	= xd.CreateAttribute("numloops");
			// This writes the loops played so far, not a loop limit, and Load reads it back into
			// the same counter.
			attr.Value	= mNumLoops.ToString();
			settings.Attributes.Append(attr);
			// FINISH
			xd.Save(Program.DataPath+FileNameRelativePath.Replace('\\', System.IO.Path.DirectorySeparatorChar));
			} // end of Save() method

		// UPDATE

		public void Reset()
			{
			mFrameTimer	= 0;
			mCurrentFrame	= 0;
			// Also clears the loop count, but leaves the playback state alone. An animation that
			// has stopped stays stopped until Playback is set again.
			mNumLoops	= 0;
			} // end of Reset() method
		
		/// <summary>
		/// Updates all frames and checks for frame change.
		/// </summary>
		public void Update(int durationInMs)
			{
			// Cleared at the start of every call, so FreshFrame is true only for the update in
			// which the frame changed.
			mFreshFrame	= false;
			// are we paused or stopped
			if (mPlaybackType == PlaybackType.Paused) return;
			if (mPlaybackType == PlaybackType.Stopped) return;
			// make sure we actually have frames in the animation
			if (mFrames.Count == 0) throw new System.Exception(string.Format("Zero frames in animation {0}",mAnimationName));
			// and that we are referencing an existing frame
			if (!(mCurrentFrame < mFrames.Count)) throw new System.Exception(string.Format("Referencing non-existent frame #{0} in animation {1}", mCurrentFrame,mAnimationName));
			// add timer to this frame
			mFrameTimer	+= durationInMs;
			// get current frame
			Frame frame	= (Frame) mFrames[mCurrentFrame];
			// if timer has elapsed, move to the next frame
			if ( this.mFrameTimer > frame.duration )
				{
				// Carrying the overshoot keeps timing steady. At most one frame is advanced per
				// call, so a long step lags behind rather than skipping frames.
				mFrameTimer	-= frame.duration;
				// Passes false so the timer keeps the carried remainder.
				NextFrame(false);
				}
			} // end of Update() method

		public bool IsFinished()
			{
			return this.mPlaybackType == PlaybackType.Stopped;
			} // end of IsFinished() method

		// Set the stop state of the animationery
		public PlaybackType Playback
			{
			get { return mPlaybackType; }
			set { mPlaybackType	= value; }
			} // end of Playback

		// Set and return the looping property
		public void SetLooping(bool looping)
			{
			mLooping	= looping;
			} // end of SetLooping() method
		public bool IsLooping()
			{
			return mLooping;
			} // end of IsLooping() method

		public int GetNumLoopsPlayed()
			{
			return mNumLoops;
			} // end of GetNumLoopsPlayed() method

		public int CurrentFrame
			{
			get { return mCurrentFrame; }
			set {
				// Check the new frame is valid
				mCurrentFrame = value;
				if (mCurrentFrame<0) mCurrentFrame = 0;
				// With no frames this leaves -1.
				if (!(mCurrentFrame < mFrames.Count)) mCurrentFrame = mFrames.Count-1;
				}
			} // end of CurrentFrame property

		public void PrevFrame(bool updateTimer)
			{
			// Wraps to the last frame only when looping. Otherwise it stays on frame 0.
			if ((mCurrentFrame == 0) && (mLooping))
				{
				mCurrentFrame	= mFrames.Count-1;
				}
			else if (mCurrentFrame>0)
				{ 
				mCurrentFrame--;
				}
			if (updateTimer) mFrameTimer = 0;
			} // end of PrevFrame() method
		
		public void NextFrame(bool updateTimer)
			{
			// The guard keeps the index from stepping more than one past the end.
			if ( mCurrentFrame < mFrames.Count )
				{
				mCurrentFrame++;
				}
			if (mCurrentFrame == mFrames.Count)
				{
				if (mLooping)
					{
					mNumLoops++;
					mCurrentFrame	= 0;
					}
				else
					{
					// A non-looping animation stops and holds on its last frame. IsFinished then
					// reports true.
					mPlaybackType	= PlaybackType.Stopped;
					mCurrentFrame = mFrames.Count-1;
					}
				}
			mFreshFrame = true;
			if (updateTimer) 
				{
				mFrameTimer	= 0;
				}
			} // end of NextFrame() method

		// Returns the Animationery Frame Object for the current Frame
		public Frame GetCurrentFrame() 
			{ 
			return (Frame) mFrames[mCurrentFrame]; 
			} // end of GetCurrentFrame() method

		public Frame GetFrame(int index) 
			{ 
			return (Frame) mFrames[index]; 
			} // end of GetFrame() method

		// Returns the Total number of Frames in this animationery
		public int GetNumFrames() 
			{ 
			return mFrames.Count; 
			} // end of GetNumFrames() method

		// Load the Spritesheet Surface
		public void LoadTexture(string RelativePath) 
			{
			mTextureFileName	= RelativePath;
			mSurface			= new Surface(Program.DataPath+RelativePath);
			mSprite				= new GLSprite(mSurface);
			} // end of LoadTexture() method
		public string GetTextureName() 
			{
			return mTextureFileName;
			} // end of GetTextureName() method

		public void AddFrame(Frame frame)
			{
			mFrames.Add(frame);
			mCurrentFrame	= mFrames.Count-1;
			}
		public void DeleteFrame(int index)
			{
			mFrames.RemoveAt(index);
			// Keeps the same frame current when a frame at or before it is removed. For example,
			// with current 3, deleting 1 gives 2.
			if (!(mCurrentFrame<index)) mCurrentFrame--;
			if (mCurrentFrame<0) mCurrentFrame = 0;
			}
		// inserts a frame before the given index and makes it the current frame
		public void InsertFrameBefore(int index, Frame frameToInsert)
			{
			// Out-of-range indices are clamped, so insertion always succeeds: past the end
			// appends, and a negative index prepends.
			if (index > mFrames.Count) index = mFrames.Count;
			if (index < 0) index = 0;
			mFrames.Insert(index, frameToInsert);
			mCurrentFrame	= index;
			}


		// Animationery Frame Handling Methods

		// Generic Draw Method
		public void Draw(int x, int y, bool flipX, Color color)
			{
			Draw(x, y, null, flipX, color);
			} // end of Draw() method
		public void Draw(int x, int y, Surface destination, bool flipX, Color color)
			{
			Draw(x, y, mCurrentFrame, destination, flipX, color);
			} // end of Draw() method
		public void Draw(int x, int y, int frameNumber, bool flipX, Color color)
			{
			Draw(x, y, frameNumber, null, flipX, color);
			} // end of Draw() method
		public void Draw(int x, int y, int frameNumber, Surface destination, bool flipX, Color color)
			{
			DrawScaled(x, y, frameNumber, destination, 1.0f, flipX, color);
			} // end of Draw() method

		public void DrawScaled(int x, int y, float scale, bool flipX, Color color)
			{
			DrawScaled(x, y, null, scale, flipX, color);
			} // end of DrawScaled() method
		public void DrawScaled(int x, int y, Surface destination, float scale, bool flipX, Color color)
			{
			DrawScaled(x, y, CurrentFrame, destination, scale, flipX, color);
			} // end of DrawScaled() method
		public void DrawScaled(int x, int y, int frameNumber, float scale, bool flipX, Color color)
			{
			DrawScaled(x, y, frameNumber, null, scale, flipX, color);
			} // end of DrawScaled() method
		/// <summary>
		/// Does nothing until a texture is loaded. The handle is the offset from (x,y) to the
		/// frame's left edge, and its Y is measured to the frame's bottom, which is why Height is
		/// subtracted.
		/// </summary>
		public void DrawScaled(int x, int y, int frameNumber, Surface destination, float scale, bool flipX, Color color)
			{
			if (mSurface==null) return;
			Frame frame		= GetFrame(frameNumber);
			Rectangle dstRect;
			if (flipX)
				{
				// Mirrors about x. For example, with handle.X 4, width 10 and scale 2, the
				// unflipped left edge is x+8 and the flipped one is x-28.
				dstRect		= new Rectangle(
					x-(int) (frame.handle.X*scale)-(int) (frame.frame.Width*scale),
					y+(int) ((frame.handle.Y-frame.frame.Height)*scale),
					(int) (frame.frame.Width*scale),
					(int) (frame.frame.Height*scale)
					);
				}
			else
				{
				dstRect		= new Rectangle(
					x+(int) (frame.handle.X*scale),
					y+(int) ((frame.handle.Y-frame.frame.Height)*scale),
					(int) (frame.frame.Width*scale),
					(int) (frame.frame.Height*scale)
					);
				}
			Rectangle	sourceFrame	= frame.frame;
			if (flipX)
				{
				// A negative source width with the origin moved to the right edge tells the sprite
				// to sample the frame mirrored.
				sourceFrame.X	+= sourceFrame.Width;
				sourceFrame.Width	= -sourceFrame.Width;
				}
			mSprite.Draw(sourceFrame,dstRect,color,false,false,0);
			} // end of DrawScaled() method
		
		// INTERNAL ANIMATION VARIABLES

		// Array of animation frames
		ArrayList mFrames = new ArrayList();

		// The Surface the animation is loaded to
		Surface mSurface = null;
		GLSprite mSprite = null;

		// Elapsed Drawing time for the current frame
		int mFrameTimer		= 0;

		// Total durationInMs of the animation in ms
		int mDuration = 0; 

		// Looping?
		bool mLooping 	= false;

		int mNumLoops	= 0;

		// Currentframe
		int mCurrentFrame = 0;

		// Current playback status
		public enum PlaybackType { Stopped, Paused, Forwards }; // not including frame by frame
		PlaybackType mPlaybackType = PlaybackType.Forwards;

		bool mFreshFrame = false;

		/// <summary>
		/// Recomputes the total length from the frame durations. Nothing else in the class keeps
		/// mDuration current.
		/// </summary>
		public void DevUpdate()
			{
			mDuration = 0;
			foreach(Frame frame in mFrames)
				{
				mDuration += frame.duration;
				} // end of for each
			} // end of DevUpdate() method
		
		} // End of Animation class
} // End of namespace Animationery
