/*
 * Advances video playback on a scene node so that its frame count matches the time elapsed since a
 * stored start timestamp, at 24 frames per second. Encoded bytes are fed to a frame grabber until
 * enough frames are ready, and the latest frame, cropped if a valid crop region exists, is copied
 * into a cached texture that the node shows. The frame count and byte offset are kept as number
 * values on tv.Object, and the grabber, byte data, pixel arrays and texture as temp objects. When
 * the data runs out or a frame copy fails, Tv_init_video is called and nothing is drawn.
 */
using System;
using CocosSharp;
using Microsoft.Xna.Framework.Graphics;
using Scene;
using Resources;
using Utilities;
using Imaging.FrameGrabbing;
using FeedStates;
using TimeStamps;

namespace BriroVia
{
	internal partial class Animations
	{
		public static void Tv_android (ObjectView tv)
		{
			var node = tv.Object.TempObject (ResourceDecoder.ReadResourceString (13044)) as SceneNode;

			if (node == null) {
	
				// Tv_init is expected to create the node, because the second lookup's result is
				// used without a null check.
				Tv_init (tv);
				node = tv.Object.TempObject (ResourceDecoder.ReadResourceString (13044)) as SceneNode;
		
			}

			if (!tv.Object.BoolValue (ResourceDecoder.ReadResourceString (12150))) {
				node.SetHidden (true);
				return;
			}

			var frame = (int)tv.Object.NumberValue (ResourceDecoder.ReadResourceString (13018));
			var grabber = tv.Object.TempObject (ResourceDecoder.ReadResourceString (12960)) as FrameGrabber;
			var data = tv.Object.TempObject (ResourceDecoder.ReadResourceString (12978)) as byte[];
			var offset = (uint)tv.Object.NumberValue (ResourceDecoder.ReadResourceString (12996));
			if (grabber == null) {
				node.SetHidden (true);
				return;
			}

			var start = (tv.Object.ObjectValue (ResourceDecoder.ReadResourceString (13032)) as TimeStamp).ToDateTime ();
			var elapsed = start.Subtract (DateTime.UtcNow);

			// Elapsed is start minus now, so it is negative after the start; 2.5 s in gives 2500 /
			// 1000 * 24 = 60.
			int targetFrame = (int)Math.Round (-elapsed.TotalMilliseconds / 1000 * 24);

			if (frame == targetFrame)
				return;

			node.SetHidden (false);
			node.MarkNeedsRefresh ();

			while (frame < targetFrame) {

				int read;
				// Feed is given everything from offset to the end, and only FrameReady results
				// count as a frame.
				var state = grabber.Feed (data, (int)offset, (int)(data.Length - (long)offset), out read);
				offset += (uint)read;

				if ((long)offset >= data.Length) {
					PlatformHelper.LogMessage (ResourceDecoder.ReadResourceString (13062));
					Tv_init_video (tv);
					return;
				}

				if (state == PlaybackState.FrameReady)
					++frame;
			}

			// The offset and frame are saved only after the loop, so the next call resumes from
			// there.
			tv.Object.NumberValue (ResourceDecoder.ReadResourceString (12996), (double)offset);
			tv.Object.NumberValue (ResourceDecoder.ReadResourceString (13018), (double)frame);

			var instanceData = (int[])tv.Object.TempObject (ResourceDecoder.ReadResourceString (13088));
			var croppedData = (int[])tv.Object.TempObject (ResourceDecoder.ReadResourceString (13110));
			var instanceImage = (Texture2D)tv.Object.TempObject (ResourceDecoder.ReadResourceString (13130));
			var crop = grabber.GetCropRegion ();

			// Buffers are sized from the grabber's dimensions once, then reused.
			if (instanceData == null) {
				instanceData = new int[grabber.GetFrameWidth () * grabber.GetFrameHeight ()];
				tv.Object.TempObject (ResourceDecoder.ReadResourceString (13088), (object)instanceData);

				croppedData = new int[crop.Right * crop.Bottom];
				tv.Object.TempObject (ResourceDecoder.ReadResourceString (13110), (object)croppedData);

				if (crop.IsValid)
					instanceImage = new Texture2D (CCApplication.XnaDeviceManager.GraphicsDevice, crop.Right, crop.Bottom, false, SurfaceFormat.Color);
				else
					instanceImage = new Texture2D (CCApplication.XnaDeviceManager.GraphicsDevice, grabber.GetFrameWidth (), grabber.GetFrameHeight (), false, SurfaceFormat.Color);

				tv.Object.TempObject (ResourceDecoder.ReadResourceString (13130), (object)instanceImage);
			}

			if (!grabber.TryCopyFrame (ref instanceData)) {
				PlatformHelper.LogMessage (ResourceDecoder.ReadResourceString (13140));
				Tv_init_video (tv);
				return;
			}

			if (crop.IsValid) {
				var frameWidth = grabber.GetFrameWidth ();

				// BlockCopy counts bytes, 4 per int; with width 640 and crop.Right 600, row 1
				// reads from byte 2560 and writes 2400 bytes at 2400.
				for (var row = 0; row < crop.Bottom; row++)
					Buffer.BlockCopy (instanceData, row * frameWidth * 4, croppedData, row * crop.Right * 4, crop.Right * 4);

				instanceImage.SetData (croppedData, 0, crop.Right * crop.Bottom);
			} else {
				instanceImage.SetData (instanceData);
			}

			node.layoutController.SetContent (instanceImage);
		}
	}
}
