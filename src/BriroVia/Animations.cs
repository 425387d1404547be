/*
 * Drives three kinds of scene animation for object views: a rain window, lamp light sources and a
 * video screen. Daynight runs repeatedly. On its first active call it has CreateRainWindow build
 * the node group and the two particle emitters. Later calls fade that group in or out according to
 * DeviceReport flags. The TV methods share per-object state through keyed TempObject, NumberValue
 * and ObjectValue entries. Tv_init loads a FrameGrabber through Tv_init_video if none is stored
 * yet and sizes a backing node to its frame. Tv toggles a flag and resets the playback timestamp
 * and counter.
 */
using System;
using System.IO;
using System.Linq;
using CocosSharp;
using Android.Graphics;
using Java.Nio;
using Microsoft.Xna.Framework.Graphics;
using App.Options;
using Assets;
using ColorPalette;
using Display;
using Drawing;
using Imaging.FrameGrabbing;
using FeedStates;
using TimeStamps;
using Resources;
using Scene;
using Scroll;
using Utilities;

namespace BriroVia
{
    partial class Animations
    {
        /// <summary>
        /// Rain-window objects are read through TempObject keys that CreateRainWindow fills. One
        /// object, matched by name, is handled instead as the room's light layer.
        /// </summary>
        public static void Daynight(ObjectView objectView)
        {
            ParticleEmitter parChild;
            ParticleEmitter parBg;
            SceneNode window;
            float transparency;

            // For the named object, the value from DeviceReport.GetMasterVolume becomes the
            // opacity of this view and of a second view found by name in the room, after
            // Do_light_source positions the light sprite.
            if (objectView.Object.Name.Equals(ResourceDecoder.ReadResourceString(12508)))
            {
                transparency = DeviceReport.GetMasterVolume();
                Do_light_source(objectView);
                objectView.SetOpacityValue(transparency);
                var tShader = objectView.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(12574));
                if (tShader != null)
                {
                    tShader.SetOpacityValue(transparency);
                }
                return;
            }

            parChild = (ParticleEmitter)objectView.Object.TempObject(ResourceDecoder.ReadResourceString(12600));
            parBg = (ParticleEmitter)objectView.Object.TempObject(ResourceDecoder.ReadResourceString(12606));
            window = (SceneNode)objectView.Object.TempObject(ResourceDecoder.ReadResourceString(12612));
            // While the object's boolean flag is false, nothing is built or animated.
            if (!objectView.Object.Bool(ResourceDecoder.ReadResourceString(12624)))
            {
                return;
            }

            // On the first active call only the nodes are built. Fading starts on the next call,
            // with the group starting at opacity 0 unless the fullscreen flag was set.
            if (window == null)
            {
                CreateRainWindow(objectView);
                return;
            }

            ((CCNode)objectView).Children[0].Opacity = 0;
            ((SceneNode)objectView.Object.TempObject(ResourceDecoder.ReadResourceString(12640)))?.SetOpacityValue(DeviceReport.GetMasterVolume());
            // Each call moves the group's opacity by 0.01 and clamps it to 0..1, so a full fade
            // takes 100 calls. For example, 0.995 + 0.01 clamps to 1. The fullscreen branch runs
            // one emitter and the online branch runs the other; otherwise both stop while the
            // group fades out.
            if (DeviceReport.GetIsFullscreen())
            {
                window.SetOpacityValue(Math.Min(window.GetOpacityValue() + 0.01f, 1f));
                parBg.Start();
                parChild.Stop();
            }
            else if (DeviceReport.GetIsOnline())
            {
                window.SetOpacityValue(Math.Min(window.GetOpacityValue() + 0.01f, 1f));
                parBg.Stop();
                parChild.Start();
            }
            else
            {
                window.SetOpacityValue(Math.Max(window.GetOpacityValue() - 0.01f, 0f));
                parBg.Stop();
                parChild.Stop();
            }
        }

        /// <summary>
        /// Builds a front node and a group node, both sized to the object. The group holds a
        /// half-transparent black shade, a linked sprite and two emitters. The shade and the
        /// emitters are 200 units wider than the object.
        /// </summary>
        public static void CreateRainWindow(ObjectView window)
        {
            ((CCNode)window).Children[0].Opacity = 0;

            var front = new SceneNode(new CGRect(0, 0, window.Object.Width, window.Object.Height));
            window.AddSubview(front);

            var group = new SceneNode(new CGRect(0, 0, window.Object.Width, window.Object.Height));
            window.AddSubview(group);

            var shade = new SceneNode(new CGRect(0, 0, window.Object.Width + 200, window.Object.Height));
            shade.SetFillColor(Colors.Black());
            shade.SetOpacityValue(0.5f);
            group.AddSubview(shade);

            SpriteNode img = new SpriteNode();
            // The sprite texture is named by one of the object's string values, and its frame
            // matches the texture's content size.
            TextureSprite sprite = TextureSprite.FromTextureName(window.Object.String(ResourceDecoder.ReadResourceString(5210)));
            img.SetFrame(new CGRect(0, 0, sprite.GetContentSize().Width, sprite.GetContentSize().Height));
            img.SetContent(sprite.GetSprite());
            group.layoutController.SetLinkedNode(img);

            // The PageFlipper is added only while this flag is false. It is centred on the
            // sprite's size and stored under the key that Daynight later reads to set its opacity.
            // In debug mode it starts fully transparent.
            if (!window.Object.Bool(ResourceDecoder.ReadResourceString(12652)))
            {
                var flipper = new PageFlipper(sprite);
                front.AddSubview(flipper);
                front.SendToBack(flipper);
                flipper.SetLogicalPosition(new CCPoint(sprite.GetContentSize().Width / 2f, sprite.GetContentSize().Height / 2f));
                window.Object.TempObject(ResourceDecoder.ReadResourceString(12640), flipper);
                if (DeviceReport.GetIsDebugMode())
                {
                    flipper.SetOpacityValue(0f);
                }
            }

            ParticleEmitter parBg;
            parBg = new ParticleEmitter(new CGRect(0, 0, window.Object.Width + 200, window.Object.Height));
            group.AddSubview(parBg);
            // Both emitters start at the same point with the same numeric arguments and differ
            // only in particle type. The second emitter gets no resource string.
            parBg.StartAtParticle(new CCPoint(512, 20), typeof(ScrollingParticle), 40, 5, ResourceDecoder.ReadResourceString(12672));
            window.Object.TempObject(ResourceDecoder.ReadResourceString(12612), group);
            window.Object.TempObject(ResourceDecoder.ReadResourceString(12606), parBg);

            ParticleEmitter parChild = new ParticleEmitter(new CGRect(0, 0, window.Object.Width + 200, window.Object.Height));
            group.AddSubview(parChild);
            parChild.StartAtParticle(new CCPoint(512, 20), typeof(Effects.Drizzle.RainDrop), 40, 5, null);
            window.Object.TempObject(ResourceDecoder.ReadResourceString(12600), parChild);

            // Unless the fullscreen flag is set, the group starts invisible and Daynight fades it
            // in.
            if (!DeviceReport.GetIsFullscreen())
            {
                group.SetOpacityValue(0f);
            }
        }

        /// <summary>
        /// Attaches a light sprite to this view's layout controller and keeps it aligned with
        /// whichever lamp view exists. A lamp found by the first name takes precedence over the
        /// standing lamp.
        /// </summary>
        public static void Do_light_source(ObjectView objectView)
        {

            ObjectView lamp = objectView != null ? objectView.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(12706)) : null;
            ObjectView lampStanding = objectView?.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(12716));
            ObjectView lampStandingNaked = objectView != null ? objectView.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(12556)) : null;
            // All work happens only when DeviceReport.ReturnOne returns more than 1.
            if (DeviceReport.ReturnOne() > 1)
            {
                if (lamp != null || lampStanding != null)
                {
                    // The sprite is created once, when no linked node exists and at least one lamp
                    // has the flag that Tv also uses as its on/off flag. It is drawn at twice the
                    // texture size. The third view gets its own sprite from the same texture.
                    if (objectView?.layoutController.GetLinkedNode() == null)
                    {
                        if ((lamp != null && lamp.Object.BoolValue(ResourceDecoder.ReadResourceString(12150)))
                            || (lampStanding != null && lampStanding.Object.BoolValue(ResourceDecoder.ReadResourceString(12150))))
                        {
                            TextureSprite targetLamp;
                            if (lamp != null)
                            {
                                targetLamp = TextureSprite.FromTextureName(ResourceDecoder.ReadResourceString(12732));
                            }
                            else
                            {
                                targetLamp = TextureSprite.FromTextureName(ResourceDecoder.ReadResourceString(12774));
                            }
                            SpriteNode physicObject = new SpriteNode();
                            physicObject.SetFrame(CGRect.Make(0, 0, targetLamp.GetContentSize().Width * 2, targetLamp.GetContentSize().Height * 2));
                            physicObject.SetContent(targetLamp.GetSprite());
                            objectView.layoutController.SetLinkedNode(physicObject);

                            if (lampStandingNaked != null)
                            {
                                SpriteNode physicObject1 = new SpriteNode();
                                physicObject1.SetFrame(CGRect.Make(0, 0, targetLamp.GetContentSize().Width * 2, targetLamp.GetContentSize().Height * 2));
                                physicObject1.SetContent(targetLamp.GetSprite());
                                lampStandingNaked.layoutController.SetLinkedNode(physicObject1);
                            }
                        }
                    }

                }
                // If the lamp's flag is on, the light copies the lamp's scale and sits at a
                // quarter of its logical position, so a lamp at (400, 200) puts it at (100, 50).
                // If the flag is off, the linked node is removed, and the next call can recreate
                // it.
                if (lamp != null)
                {
                    if (lamp.Object.BoolValue(ResourceDecoder.ReadResourceString(12150)))
                    {
                        var clv = objectView.layoutController.GetLinkedNode();
                        clv.ScaleX = lamp.ScaleX;
                        clv.ScaleY = lamp.ScaleY;
                        objectView.layoutController.GetLinkedNode().SetRelativePosition(new CCPoint(lamp.GetLogicalPosition().X / 4, lamp.GetLogicalPosition().Y / 4));
                    }
                    else
                    {
                        objectView.layoutController.SetLinkedNode(null);
                    }
                }
                else if (lampStanding != null)
                {
                    if (lampStanding.Object.BoolValue(ResourceDecoder.ReadResourceString(12150)))
                    {
                        var clv = objectView.layoutController.GetLinkedNode();
                        // The ratio is 4 divided by the object's numeric value, so a value of 2
                        // gives a ratio of 2. The lamp point, shifted 35 units on Y and converted,
                        // is divided by 4 and multiplied by the ratio, so (400, 200) becomes (200,
                        // 100).
                        var ratio = 4f / (float)objectView.Object.NumberValue(ResourceDecoder.ReadResourceString(8224));
                        clv.Scale = ratio;
                        var t = lampStanding.RoomView.ConvertPointTo(new CCPoint(lampStanding.GetLogicalPosition().X, lampStanding.GetLogicalPosition().Y - 35), lampStanding.GetSceneParent());
                        objectView.layoutController.GetLinkedNode().SetRelativePosition(new CCPoint(t.X / 4 * ratio, t.Y / 4 * ratio));
                        if (lampStandingNaked != null)
                        {
                            // The third view's sprite is set to scale 4 and placed at the
                            // converted point without any division.
                            lampStandingNaked.layoutController.GetLinkedNode().Scale = 4;
                            var t1 = lampStandingNaked.ConvertPointTo(new CCPoint(lampStanding.GetLogicalPosition().X, lampStanding.GetLogicalPosition().Y - 35), lampStanding.GetSceneParent());
                            lampStandingNaked.layoutController.GetLinkedNode().SetRelativePosition(new CCPoint(t1.X, t1.Y));
                        }
                    }
                    else
                    {
                        objectView.layoutController.SetLinkedNode(null);
                    }
                }
                else
                {
                    // With neither lamp present, any linked light sprite is removed.
                    objectView.layoutController.SetLinkedNode(null);
                }
            }
        }

        #region Video
        /// <summary>
        /// The bitmap's rows, padding included, are copied into a Java buffer of RowBytes × Height
        /// bytes. For example, 200 row bytes by 50 rows gives 10000 bytes. That array is uploaded
        /// as a Bgr565 texture with no mipmaps.
        /// </summary>
        public static CCTexture2D GetTexture2DFromBitmap(GraphicsDevice graphicsDevice,Bitmap bitmap)
        {
            var size = bitmap.RowBytes * bitmap.Height;
            var buffer = ByteBuffer.Allocate(size);
            bitmap.CopyPixelsToBuffer(buffer);
            // Rewind resets the buffer position so that Get reads from the first pixel byte.
            buffer.Rewind();

            var bytes = new byte[size];
            buffer.Get(bytes);

            var texture = new Texture2D(graphicsDevice,bitmap.Width,bitmap.Height,false,SurfaceFormat.Bgr565);
            texture.SetData(bytes);

            return new CCTexture2D(texture);
        }

        public static void Tv_init_video(ObjectView tv)
        {
            var assets = Android.App.Application.Context.Assets;
            // The asset path is built from a prefix, the object's string value and a suffix. The
            // descriptor supplies the length, and a separate stream supplies the bytes.
            var f = assets.OpenFd(ResourceDecoder.ReadResourceString(12808) + tv.Object.StringValue(ResourceDecoder.ReadResourceString(12828)) + ResourceDecoder.ReadResourceString(12842));
            byte[] buf;
            using (BinaryReader reader = new BinaryReader(assets.Open(ResourceDecoder.ReadResourceString(12808) + tv.Object.StringValue(ResourceDecoder.ReadResourceString(12828)) + ResourceDecoder.ReadResourceString(12842))))
            {
                buf = reader.ReadBytes((int)f.Length);
            }

            var vpb = new FrameGrabber();
            // The file length is recorded on the object before decoding starts.
            tv.Object.NumberValue(ResourceDecoder.ReadResourceString(12856), f.Length);

            int consumed = 0;
            PlaybackState s;
            int offset = 0;
            // The buffer is fed to the decoder from the current offset, and the offset advances by
            // the number of bytes consumed each pass. The loop ends on Ready or Failed.
            while (true)
            {
                s = vpb.Decode(buf, offset, buf.Length, out consumed);
                offset += consumed;
                if (s == PlaybackState.Ready) break;
                if (s == PlaybackState.Failed)
                {
                    // On failure the message is logged and nothing is stored, so Tv_init's second
                    // lookup still finds no decoder.
                    PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(12878));
                    return;
                }
            }

            PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(12922));
            // The decoder, the buffer and the offset reached are stored so that later reads can
            // continue from the offset. A counter is reset to 0 and a start timestamp is recorded.
            tv.Object.TempObject(ResourceDecoder.ReadResourceString(12960), vpb);
            tv.Object.TempObject(ResourceDecoder.ReadResourceString(12978), buf);
            tv.Object.NumberValue(ResourceDecoder.ReadResourceString(12996), offset);
            tv.Object.NumberValue(ResourceDecoder.ReadResourceString(13018), 0);
            tv.Object.ObjectValue(ResourceDecoder.ReadResourceString(13032), new TimeStamp(DateTime.UtcNow));
            f.Close();
        }

        /// <summary>
        /// Input touches on the view are swallowed, and the timestamp and counter are reset before
        /// a decoder is fetched or loaded.
        /// </summary>
        public static void Tv_init(ObjectView tv)
        {
            tv.SetTouchSwallowed(true);
            tv.Object.ObjectValue(ResourceDecoder.ReadResourceString(13032), new TimeStamp(DateTime.UtcNow));
            tv.Object.NumberValue(ResourceDecoder.ReadResourceString(13018), 0);

            FrameGrabber vpb = tv.Object.TempObject(ResourceDecoder.ReadResourceString(12960)) as FrameGrabber;
            if (vpb == null)
            {
                Tv_init_video(tv);
                vpb = tv.Object.TempObject(ResourceDecoder.ReadResourceString(12960)) as FrameGrabber;
            }

            // The backing node first takes the view's content rect. It is stored under a key,
            // added and sent to the back.
            SceneNode v = new SceneNode(tv.GetContentRect());
            tv.Object.TempObject(ResourceDecoder.ReadResourceString(13044), v);
            tv.AddSubview(v);
            tv.SendToBack(v);
            ((CCNode)tv).AnchorPoint = ((CCNode)tv).AnchorPoint;
            ((CCNode)v).ZOrder = -1000;

            // Without a decoder the node keeps the view's size. Otherwise it is sized from a valid
            // crop region's right and bottom edges, or else from the full frame size.
            if (vpb == null)
                return;
            FrameGrabber.CropRegion crop = vpb.GetCropRegion();
            if (crop.IsValid)
                v.SetContentRect(new CGRect(0, 0, crop.Right, crop.Bottom));
            else
                v.SetContentRect(new CGRect(0, 0, vpb.GetFrameWidth(), vpb.GetFrameHeight()));
        }

        /// <summary>
        /// Toggles the object's on/off flag. Only turning it on restarts the timestamp and resets
        /// the counter to 0; turning it off leaves them unchanged.
        /// </summary>
        public static void Tv(ObjectView tv)
        {
            if (tv.Object.BoolValue(ResourceDecoder.ReadResourceString(12150)))
            {
                tv.Object.BoolValue(ResourceDecoder.ReadResourceString(12150), false);
            }
            else
            {
                tv.Object.BoolValue(ResourceDecoder.ReadResourceString(12150), true);
                tv.Object.ObjectValue(ResourceDecoder.ReadResourceString(13032), new TimeStamp(DateTime.UtcNow));
                tv.Object.NumberValue(ResourceDecoder.ReadResourceString(13018), 0);
            }
        }
        #endregion

    }
}
