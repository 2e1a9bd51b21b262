using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;

using MelbeMex.Sys.Config;
using MelbeMex.Sys.Threading;
using MelbeMex.Transport.CE.Core;
using MelbeMex.Transport.CE.Gui;
using Xunit;

namespace MelbeMex.Transport.CE.Tests
{
	/// <summary>
	/// The rules the start rests on: configuration defaults, types and filters, the theme's closest
	/// match, the response timer, the bitmap cache and its load stack, and the menu's slots. In
	/// the shell's collection, so that the program's own configuration is the first one loaded.
	/// </summary>
	[Collection("Shell")]
	public class RuleTests
	{
		/// <summary>
		/// The two Where items differ only in Environment, and MonoOnly carries Platform='Mono', so
		/// loads with different filters see different content.
		/// </summary>
		private const string CONFIG = @"<Configuration ConfigName='Test' VersionMajor='2'>
  <Section Name='Unit' ClassName='X'>
    <Item Key='Count' Value='7' />
    <Item Key='Bad' Value='seven' />
    <Item Key='Flag' Value='True' />
    <Item Key='Where' Value='bench' Environment='Test' />
    <Item Key='Where' Value='road' Environment='Live' />
    <Section Name='Child' />
    <Section Name='MonoOnly' Platform='Mono' />
  </Section>
</Configuration>";

		private static ConfigurationSettings Load(string environment, string platform)
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, CONFIG);
			return new ConfigurationSettings(file, environment, platform);
		}

		[Fact]
		public void ConfigurationReadsTypedValuesWithDefaults()
		{
			ConfigurationSettings settings = Load(null, null);
			IConfigSection unit = settings.GetConfigSection("Unit");

			Assert.Equal(7, unit["Count", 0]);
			// A value that does not parse as the default's type gives the default back.
			Assert.Equal(-1, unit["Bad", -1]);
			Assert.True(unit["Flag", false]);
			// The section's ClassName attribute can be read like an item.
			Assert.Equal("X", unit["ClassName", ""]);
			Assert.Equal("none", unit["Missing", "none"]);
			Assert.Null(settings.GetConfigSection("Missing"));
		}

		[Fact]
		public void ConfigurationFiltersByEnvironmentAndPlatform()
		{
			IConfigSection test = Load("Test", "CE").GetConfigSection("Unit");
			IConfigSection live = Load("Live", "Mono").GetConfigSection("Unit");

			Assert.Equal("bench", test["Where", ""]);
			// Platform CE drops MonoOnly. Child has no Platform, so every platform keeps it.
			Assert.Equal(new string[] { "Child" }, Keys(test.GetSections()));
			Assert.Equal("road", live["Where", ""]);
			Assert.Equal(new string[] { "Child", "MonoOnly" }, Keys(live.GetSections()));
		}

		private static string[] Keys(IConfigSection[] sections)
		{
			List<string> keys = new List<string>();
			foreach (IConfigSection section in sections)
			{
				keys.Add(section.Key);
			}
			return keys.ToArray();
		}

		[Fact]
		public void ResponseTimerExpiresOnceAndNotWhenCleared()
		{
			List<object> expired = new List<object>();
			using (ResponseTimer timer = new ResponseTimer(new EventFactory()))
			{
				timer.ResponseTimedOut += delegate(object cookie, object data) { lock (expired) { expired.Add(cookie + "=" + data); } };
				// Arguments are cookie, data and milliseconds. Setting cookie 42 again replaces
				// data 2 with 3, so it fires once, with 3.
				timer.SetTimer("kept", 1, 200);
				timer.SetTimer(42, 2, 200);
				timer.SetTimer(42, 3, 300);
				timer.SetTimer("cleared", 4, 200);
				timer.ClearTimer("cleared");
				// One second is well past the longest timer of 300 ms, so every timer that will
				// fire has fired.
				Thread.Sleep(1000);
			}

			// kept fires at 200 ms, before 42 at 300 ms.
			Assert.Equal(new object[] { "kept=1", "42=3" }, expired.ToArray());
		}

		[Fact]
		public void ThemeMatchClosestLoadsItsSectionAndGivesNoImageForAKeyThatMatchesNone()
		{
			IConfigSection unit = Load(null, null).GetConfigSection("Unit");

			// Count.Big has no item of its own, so the closest match is Count, which gives "7".
			Assert.Equal("7", new Consts.StringImpl(unit).MatchClosest("Count.Big"));
			// Child holds no items, so Logo matches nothing.
			Assert.Null(new Consts.ImagesImpl(unit.GetSections()[0]).MatchClosest("Logo"));
		}

		[Fact]
		public void AtomicStackGivesEveryItemPushedAtOnceToOnePopAndDisposeWakesEveryWaiter()
		{
			AtomicStack stack = new AtomicStack();
			int popped = 0;
			List<Thread> poppers = new List<Thread>();
			for (int i = 0; i < 3; i++)
			{
				// Pop returns null only once the stack is disposed, so each popper loops until
				// then.
				Thread popper = new Thread(delegate() { while (stack.Pop() != null) { Interlocked.Increment(ref popped); } });
				popper.IsBackground = true;
				popper.Start();
				poppers.Add(popper);
			}

			System.Threading.Tasks.Parallel.For(0, 100000, delegate(int i) { stack.Push(i); });
			// The count must equal 100000 exactly. An item popped twice overshoots, and the wait
			// then times out.
			ShellFixture.Wait(delegate { return popped == 100000; }, 5000);
			// This gives the poppers time to block in Pop again, so that Dispose has waiters to
			// wake.
			Thread.Sleep(200);
			stack.Dispose();
			foreach (Thread popper in poppers)
			{
				Assert.True(popper.Join(2000), "a Pop still waits");
			}
		}

		/// <summary>
		/// Bitmaps of 30 bytes; the first load of "big" runs out of memory.
		/// </summary>
		private class Loader : IBitmapLoader
		{
			private bool _failed;

			public Bitmap AlphaBlend(Bitmap opaqueBitmap, byte alpha, Color color) { return null; }
			public void Render(Stream bitmapStream, Bitmap destBitmap, Rectangle destRect) { }

			public Stream LoadFromFile(string fileName)
			{
				// Only the first load of big fails, so the reload after the flush succeeds.
				if (fileName == "big" && !_failed)
				{
					_failed = true;
					throw new OutOfMemoryException();
				}
				return new MemoryStream(new byte[30]);
			}
		}

		[Fact]
		public void BitmapCacheKeepsWhatFitsAfterAClearAndLoadsAgainAfterRunningOutOfMemory()
		{
			Events loaded = new Events();
			BitmapCache.BitmapEvent handler = delegate(BitmapCache sender, BitmapCache.KeyedBitmap bitmap)
			{
				loaded.Add("{0} {1}", bitmap.FileName, bitmap.Render(null, Rectangle.Empty, GraphicsUnit.Pixel, null));
			};
			using (BitmapCache cache = new BitmapCache(new Loader()))
			{
				Action<string> load = delegate(string name)
				{
					// A bitmap not yet cached gives null from GetBitmap and arrives through the
					// handler once it is loaded.
					Assert.Null(cache.GetBitmap(name, null, handler));
					Assert.Equal(name + " True", loaded.Next<string>());
				};
				// Bitmaps are 30 bytes each against a limit of 100: three fit (90) and a fourth
				// would reach 120.
				cache.MaxCacheSize = 100;
				load("a");
				load("b");
				cache.Clear();
				load("c");
				load("d");
				// Three bitmaps fit, so after the Clear c stays when d comes.
				Assert.NotNull(cache.GetBitmap("c", null, handler));
				// Running out of memory flushes the cache, and big is loaded again.
				load("big");
			}
		}

		[Fact]
		public void SubMenuKeepsItemsInTheirSlots()
		{
			SubMenu menu = new SubMenu("Test", 6);
			menu.Visible = true;
			menu.Size = new System.Drawing.Size(700, 80);

			menu.AddMenuItem("Two", 2);
			// Appended items take the first free slots, 0 and 1, around Two in slot 2.
			menu.AppendMenuItem("First");
			menu.AppendMenuItem("Next");
			menu.AddMenuItem("Hidden", 3);
			menu.SetVisible("Hidden", 3, false);
			menu.AddMenuItem("Gone", 4);
			menu.RemoveMenuItem("Gone", 4);

			// Seven slots of 100 pixels across the menu.
			SortedDictionary<int, object> shown = new SortedDictionary<int, object>();
			foreach (PictureButton button in menu.Controls)
			{
				if (button.Visible)
				{
					// The button's centre divided by the 100-pixel slot width gives its slot
					// index.
					shown.Add((button.Left + button.Width / 2) / 100, button.TextObject);
				}
			}
			Assert.Equal(new int[] { 0, 1, 2 }, new List<int>(shown.Keys).ToArray());
			Assert.Equal(new object[] { "First", "Next", "Two" }, new List<object>(shown.Values).ToArray());
		}
	}
}
