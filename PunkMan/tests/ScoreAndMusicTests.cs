/*
 * Tests the hall-of-fame table and the jukebox in a game window. The table is read from and
 * written to hall-of-fame.dat, so most tests delete that file first to start from the default
 * rows. The typing and scrolling tests drive the table's own key loops from a Keys thread that
 * watches private fields.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using PunkMan.Game;
using Xunit;

namespace PunkMan.Tests
{
	public class ScoreAndMusicTests
	{
		static readonly string TableFile = Game.Game.GetDataFilePath("hall-of-fame.dat");

		static TopScore NewTable(GameWindow window)
		{
			return new TopScore(window.Game, window.Display, window.Keyboard);
		}

		/// <summary>
		/// The table's rows as "name score".
		/// </summary>
		static string[] Rows(TopScore table)
		{
			return Field.Get<ArrayList>(table, "items").Cast<object>()
				.Select(item => item.GetType().GetProperty("Name").GetValue(item) + " " + item.GetType().GetProperty("Score").GetValue(item))
				.ToArray();
		}

		/// <summary>
		/// Ten rows named PnK, from 2500 down to 2410 in steps of 10.
		/// </summary>
		static readonly string[] Defaults = Enumerable.Range(0, 10).Select(i => "PnK " + (2500 - 10 * i)).ToArray();

		[Fact]
		public void StoredTableComesBackAfterARestart()
		{
			File.Delete(TableFile);
			using (GameWindow window = new GameWindow())
			{
				TopScore table = NewTable(window);
				table.Put("ZED", 2455);
				table.Store();
				string[] stored = Rows(table);
				// Put adds a row rather than dropping the lowest: 10 defaults plus ZED make 11.
				Assert.Equal(11, stored.Length);
				Assert.Equal(stored, Rows(NewTable(window)));
			}
		}

		[Fact]
		public void PutPlacesAScoreAtItsRankAfterEqualOnes()
		{
			File.Delete(TableFile);
			using (GameWindow window = new GameWindow())
			{
				TopScore table = NewTable(window);
				Assert.Equal(2410, table.MinScore());
				table.Put("ZED", 2455);
				table.Put("TIE", 2450);
				table.Put("LOW", 2410);
				string[] rows = Rows(table);
				// 2455 comes after the five rows 2500 to 2460, at index 5. TIE's 2450 goes after
				// the default PnK 2450, at index 7.
				Assert.Equal("ZED 2455", rows[5]);
				Assert.Equal("PnK 2450", rows[6]);
				Assert.Equal("TIE 2450", rows[7]);
				// Ten defaults and three Puts are expected to leave 12 rows.
				Assert.Equal(12, rows.Length);
			}
		}

		[Fact]
		public void CutOffOrEmptyScoreFileFallsBackToTheDefaults()
		{
			using (GameWindow window = new GameWindow())
			{
				// A file that stops partway through its first row, then an empty file, must both
				// give the defaults.
				File.WriteAllBytes(TableFile, new byte[] { 3, (byte)'Z', (byte)'E', (byte)'D', 1, 2 });
				Assert.Equal(Defaults, Rows(NewTable(window)));
				File.WriteAllBytes(TableFile, new byte[0]);
				Assert.Equal(Defaults, Rows(NewTable(window)));
			}
			File.Delete(TableFile);
		}

		[Fact]
		public void NameIsTypedWithLettersBackspaceAndReturn()
		{
			using (GameWindow window = new GameWindow())
			{
				TopScore table = NewTable(window);
				Func<string> typed = () => Field.Get<string>(table, "capString");
				ManualResetEventSlim done = new ManualResetEventSlim();
				// Letters come out in upper case, and BackSpace takes back the K before Return
				// ends the reading.
				Thread keys = Keys.Press(
					Keys.Hold("p", () => typed() == "P"),
					Keys.Hold("n", () => typed() == "PN"),
					Keys.Hold("k", () => typed() == "PNK"),
					Keys.Hold("BackSpace", () => typed() == "PN"),
					Keys.Hold("Return", () => done.IsSet));
				string name = table.ReadName();
				done.Set();
				keys.Join();
				Assert.Equal("PN", name);
			}
		}

		[Fact]
		public void TopScoreScrollsAndEscReturns()
		{
			using (GameWindow window = new GameWindow())
			{
				TopScore table = NewTable(window);
				ManualResetEventSlim back = new ManualResetEventSlim();
				// Down is held until active reaches 1 and Up until it is back at -1; Escape then
				// leaves Show with active still -1.
				Thread keys = Keys.Press(
					Keys.Hold("Down", () => Field.Get<int>(table, "active") == 1),
					Keys.Hold("Up", () => Field.Get<int>(table, "active") == -1),
					Keys.Hold("Escape", () => back.IsSet));
				table.Show();
				back.Set();
				keys.Join();
				Assert.Equal(-1, Field.Get<int>(table, "active"));
			}
		}

		[Fact]
		public void MusicPlaysFromTheStartAndNextPrevWrap()
		{
			using (GameWindow window = new GameWindow())
			{
				Jukebox jukebox = Field.Get<Jukebox>(window.Game, "jukebox");
				Assert.True(Field.Get<Microsoft.DirectX.AudioVideoPlayback.Audio>(jukebox, "playback").Playing);
				Assert.Equal(0, Field.Get<int>(jukebox, "itemNo"));
				// Prev from track 0 wraps to 1 and Next from 1 wraps to 0, so the playlist holds
				// two tracks.
				jukebox.Prev();
				Assert.Equal(1, Field.Get<int>(jukebox, "itemNo"));
				jukebox.Next();
				Assert.Equal(0, Field.Get<int>(jukebox, "itemNo"));
				jukebox.Next();
				jukebox.Next();
				Assert.Equal(0, Field.Get<int>(jukebox, "itemNo"));
				new Jukebox().Stop();
			}
		}

		[Fact]
		public void FullscreenSwitchResetsTheDevice()
		{
			using (GameWindow window = new GameWindow())
			{
				TextureManager textures = Field.Get<TextureManager>(window.Game, "texMgr");
				Field.Set(window.Game, "fullscreen", true);
				Field.Call(window.Game, "SwitchFullscreen");
				// The switch must reset the device into full screen and replace the
				// TextureManager.
				Assert.False(Field.Get<Microsoft.DirectX.Direct3D.PresentParameters>(window.Display, "presentParams").Windowed);
				Assert.NotSame(textures, Field.Get<TextureManager>(window.Game, "texMgr"));
				Assert.Contains("fullscreen switch", window.Log);
			}
		}
	}
}
