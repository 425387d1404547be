using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using Host;
using Xunit;
using static BriroVia.Tests.AppRun;

namespace BriroVia.Tests
{
	// Sounds, in the musicroom (500,100, below the reception, whose speaker plays its own music; Assets/house.plist, objects 450-457): effects (the bell's tap
	// sound, the cupboard door's open/close sounds), looping object sounds (the alarm clock, the mixer whose hum swells while it
	// runs) and room music (the speaker "music_selector" starts the room's track; the stereo changes it). Which player plays
	// them depends on Build.VERSION.SdkInt, so the tests set the device's SDK level. The silent sounds in Assets/sounds/ have
	// lengths of their own, so a line of the log tells which one played (the Xna player, SDK 26 and up, names none).
	public class SoundTests
	{
		private const string Down = "tap 492 740";
		private const string Bell = "tap 225 515";
		private const string Alarm = "tap 325 515";
		private const string ClosedCupboard = "tap 640 400";
		// the open door is drawn narrowed to its hinge side
		private const string OpenCupboard = "tap 600 400";
		private const string Mixer = "tap 750 500";
		private const string Stereo = "tap 500 490";

		private const string MusicRoom = "\"musicroom.png\" at (0, 0) size 1024x768 visible=yes";

		// Starts the app at an SDK level, plays, walks down from the reception to the musicroom and waits until it fills the
		// screen (its objects take taps from then on); the log up to then is left to read.
		private static Driver StartInMusicRoom(int sdk, string folder = null)
		{
			Driver app = StartAndPlay(folder, sdk: sdk);
			app.Run(Down);
			WaitFor(app, MusicRoom);
			return app;
		}

		// Runs a command and some frames, and answers what the app played meanwhile.
		private static string Heard(Driver app, string command, int frames)
		{
			app.Run(command);
			app.Run("frames " + frames);
			return app.Run("log");
		}

		private static int Count(string log, string line)
		{
			return log.Split('\n').Count(l => l.Trim() == line);
		}

		// What the player of the SDK level says when an effect starts: Xna's SoundEffectInstance (SoundPlayback.SoundPlayer)
		// names no file and plays at 1; SoundPool (SoundEffects.SoundEffect2) names it and caps the volume at 0.99.
		private static string EffectStart(int sdk, string sound, string seconds)
		{
			if (sdk >= 26)
				return "sound start (" + seconds + " s, volume 1)";
			return "sound start: sounds/" + sound + ".ogg (" + seconds + " s, volume 0.99)";
		}

		// A tap on an object plays its sound (ObjectView.PlaySound), a door plays its open and close sounds
		// (PlayLayer.GetSound); from Android 8 (SDK 26) through SoundPlayback.SoundPlayer, below through SoundPool.
		[Theory]
		[InlineData(28)]
		[InlineData(25)]
		public void EffectsPlayThroughThePlayerOfTheSdkLevel(int sdk)
		{
			Driver app = StartInMusicRoom(sdk);
			app.Run("frames 30");
			app.Run("log");

			Assert.Equal(1, Count(Heard(app, Bell, 30), EffectStart(sdk, "bell", "0.27")));
			// tapped again while it sounds, the bell sounds again over itself
			app.Run(Bell);
			string twice = Heard(app, Bell, 30);
			Assert.Equal(2, Count(twice, EffectStart(sdk, "bell", "0.27")));
			Assert.DoesNotContain("sound stop", twice);

			Assert.Contains(EffectStart(sdk, "cupboard_open", "0.33"), Heard(app, ClosedCupboard, 60));
			Assert.Contains(EffectStart(sdk, "cupboard_close", "0.37"), Heard(app, OpenCupboard, 60));
			Assert.DoesNotContain("the app stopped", app.Run("log"));
		}

		// The alarm clock's tap starts its looping sound and the next tap stops it; the mixer's hum, started silent,
		// swells by 0.01 a frame while the mixer runs and is silenced when it stops. The player is the one BufferedMediaExo.Load
		// picks: from SDK 27, for a file under 100 000 bytes, App.Audio.AudioPlayer (an effect player set looping); else from
		// SDK 18 AudioPlayback.AudioPlayer (AudioPlayback2.SoundPlayer's three MediaPlayers, handing over without a gap); below
		// that MediaPlayback.MediaPlayerWrapper.
		[Theory]
		[InlineData(28)]
		[InlineData(25)]
		[InlineData(17)]
		public void ALoopingObjectSoundLoopsStopsAndTakesTheVolumeTheCodeGivesIt(int sdk)
		{
			Driver app = StartInMusicRoom(sdk);
			app.Run("frames 30");
			app.Run("log");
			string named = sdk >= 26 ? "" : ": sounds/roomToneBright.ogg";

			// the alarm rings on past its 0.61 s
			string ringing = Heard(app, Alarm, 50);
			if (sdk >= 26)
				Assert.Contains("sound start (0.61 s, looped, volume 1)", ringing);
			else if (sdk > 17)
			{
				Assert.Contains("sound start: sounds/alarm_clock_2.ogg (0.61 s, volume 1)", ringing);
				Assert.Contains("sound start: sounds/alarm_clock_2.ogg (0.61 s, gapless, volume 1)", ringing);
			}
			else
				Assert.Contains("sound start: sounds/alarm_clock_2.ogg (0.61 s, looped, volume 1)", ringing);
			Assert.DoesNotContain("sound stop", ringing);
			Assert.DoesNotContain("sound pause", ringing);

			string stopped = Heard(app, Alarm, 10);
			Assert.Contains(sdk >= 26 ? "sound stop" : "sound pause: sounds/alarm_clock_2.ogg", stopped);
			Assert.DoesNotContain("alarm_clock_2.ogg (0.61 s, gapless", app.Run("frames 45") + app.Run("log"));

			string swelling = Heard(app, Mixer, 110);
			Assert.Contains("sound volume 0.01" + named, swelling);
			Assert.Contains("sound volume 0.5" + named, swelling);
			Assert.Contains("sound volume 1" + named, swelling);

			string silenced = Heard(app, Mixer, 30);
			Assert.Contains(sdk >= 26 ? "sound volume 0" : "sound pause: sounds/roomToneBright.ogg", silenced);
			Assert.Contains(EffectStart(sdk, "bother_dog", "0.43"), silenced);
		}

		// The room's music starts with the room, silent, and fades in, while the music of the room left (the reception's
		// speaker) fades out and stops; the stereo's music cross-fades with it; leaving
		// by a link stops the music, and on coming back the room's music goes on at the place it had reached, as if it had
		// played on meanwhile (RoomLayer.LoadPlot, with AudioPlayback.AudioPlayer: the SDK 25 player that can seek).
		[Fact]
		public void RoomMusicStartsWithTheRoomCrossFadesAndResumesAtItsPlace()
		{
			var wall = System.Diagnostics.Stopwatch.StartNew();
			Driver app = StartInMusicRoom(25);
			app.Run("frames 60");
			string started = app.Run("log");
			Assert.Contains("sound start: sounds/music_room.ogg (30 s, volume 1)", started);
			Assert.Contains("sound pause: sounds/music_room.ogg", started);
			Assert.Contains("sound volume 0.5: sounds/music_room.ogg", started);
			Assert.Contains("sound volume 1: sounds/music_room.ogg", started);
			Assert.Contains("sound volume 0.5: sounds/music_reception.ogg", started);
			Assert.Contains("sound stop: sounds/music_reception.ogg", started);
			double first = Seek(started, "music_room");

			double tapped = Clock(app.Run("frames 1"));
			string crossFaded = Heard(app, Stereo, 80);
			Assert.Contains("sound start: sounds/music_disco.ogg (0.93 s, volume 1)", crossFaded);
			Assert.Contains("sound volume 0.5: sounds/music_room.ogg", crossFaded);
			Assert.Contains("sound stop: sounds/music_room.ogg", crossFaded);
			Assert.Contains("sound start: sounds/music_disco.ogg (0.93 s, gapless, volume 1)", crossFaded);
			Assert.DoesNotContain("sound stop: sounds/music_disco.ogg", crossFaded);

			app.Run(Link("room/500/101"));
			WaitFor(app, Reception);
			Assert.Contains("sound stop: sounds/music_disco.ogg", app.Run("log"));

			app.Run(Link("room/500/100"));
			double back = Clock(app.Run("frames 1"));
			WaitFor(app, MusicRoom);
			app.Run("frames 60");
			string resumed = app.Run("log");
			Assert.Contains("sound start: sounds/music_room.ogg (30 s, volume 1)", resumed);
			Assert.Contains("sound volume 1: sounds/music_room.ogg", resumed);
			Assert.DoesNotContain("music_disco", resumed);
			// from its first place it has gone on by at least the time away (host time; the game counts the wall clock's)
			double gone = ((Seek(resumed, "music_room") - first) % 30 + 30) % 30;
			Assert.InRange(gone, back - tapped - 0.05, wall.Elapsed.TotalSeconds + 0.1);
		}

		// On SDK 26 and up a sound decoded from its Ogg file is kept, as 16-bit PCM, gzipped, in the app's
		// cache folder (<name>.ogg.pcm: rate, byte count, channels, samples), and a kept one is played instead of decoding it.
		[Fact]
		public void ADecodedSoundIsCachedAndTheCacheIsPlayedNextTime()
		{
			string folder = AppRun.NewDataFolder();
			string cache = Path.Combine(folder, "com.brirovia.hospital", "cache");
			Directory.CreateDirectory(cache);
			WritePcm(Path.Combine(cache, "bell.ogg.pcm"), 22050, new byte[2 * 33075], 1);

			Driver app = StartInMusicRoom(28, folder);
			app.Run("frames 30");
			app.Run("log");
			Assert.Contains("sound start (1.5 s, volume 1)", Heard(app, Bell, 30));

			Assert.Contains("sound start (0.33 s, volume 1)", Heard(app, ClosedCupboard, 60));
			string kept = Path.Combine(cache, "cupboard_open.ogg.pcm");
			using (var reader = new BinaryReader(new GZipStream(File.OpenRead(kept), CompressionMode.Decompress)))
			{
				Assert.Equal(22050, reader.ReadInt32());
				int bytes = reader.ReadInt32();
				Assert.Equal(1, reader.ReadByte());
				Assert.Equal(bytes, reader.ReadBytes(bytes + 1).Length);
				Assert.InRange(bytes / 2 / 22050.0, 0.32, 0.34);
			}
		}

		private static void WritePcm(string path, int rate, byte[] samples, byte channels)
		{
			using (var writer = new BinaryWriter(new GZipStream(File.Create(path), CompressionMode.Compress)))
			{
				writer.Write(rate);
				writer.Write(samples.Length);
				writer.Write(channels);
				writer.Write(samples);
			}
		}

		// The last place (seconds) the log says the sound was sought to.
		private static double Seek(string log, string sound)
		{
			MatchCollection seeks = Regex.Matches(log, @"sound seek ([\d.]+) s: sounds/" + sound + @"\.ogg");
			Assert.NotEmpty(seeks);
			return double.Parse(seeks[seeks.Count - 1].Groups[1].Value, CultureInfo.InvariantCulture);
		}
	}
}
