/*
 * Tests the game's start: a full Run of the main menu, the Menu's key handling, and Init failing
 * when artwork is missing. Each test sets the static Game.LogFile, directly or through GameWindow.
 */
using System;
using System.IO;
using System.Threading;
using PunkMan.Game;
using Xunit;

namespace PunkMan.Tests
{
	public class StartTests
	{
		static readonly string[] MainMenu = { "New Game", "TOP score", "exxiit" };

		[Fact]
		public void RunShowsTheMenuAndEscLeavesStoringTheScoreTable()
		{
			string table = Game.Game.GetDataFilePath("hall-of-fame.dat");
			File.Delete(table);
			Game.Game.LogFile = new StreamWriter(new MemoryStream());
			using (Game.Game game = new Game.Game(false))
			{
				// Escape is held until the score table file appears, which shows that leaving the
				// menu stores it.
				Thread keys = Keys.Press(Keys.Hold("Escape", () => File.Exists(table)));
				game.Run();
				keys.Join();
				Assert.Equal(800, game.ClientSize.Width);
				Assert.Equal("Punk Man X1", game.Text);
			}
			Assert.True(File.Exists(table));
		}

		[Fact]
		public void MenuMovesWithDownAndPicksWithReturn()
		{
			using (GameWindow window = new GameWindow())
			{
				Menu menu = new Menu(window.Game, window.Display, window.Keyboard);
				ManualResetEventSlim picked = new ManualResetEventSlim();
				// From entry 0, Down moves to 1, which Return picks.
				Thread keys = Keys.Press(
					Keys.Hold("Down", () => Field.Get<int>(menu, "active") == 1),
					Keys.Hold("Return", () => picked.IsSet));
				int choice = menu.Execute(MainMenu, true);
				picked.Set();
				keys.Join();
				Assert.Equal(1, choice);
			}
		}

		[Fact]
		public void MenuWrapsAndEscLeavesWithMinusOne()
		{
			using (GameWindow window = new GameWindow())
			{
				Menu menu = new Menu(window.Game, window.Display, window.Keyboard);
				ManualResetEventSlim left = new ManualResetEventSlim();
				// Up from entry 0 wraps to the last entry, 2; Escape then returns -1 and leaves
				// active at 2.
				Thread keys = Keys.Press(
					Keys.Hold("Up", () => Field.Get<int>(menu, "active") == 2),
					Keys.Hold("Escape", () => left.IsSet));
				int choice = menu.Execute(MainMenu, true);
				left.Set();
				keys.Join();
				Assert.Equal(-1, choice);
				Assert.Equal(2, Field.Get<int>(menu, "active"));
			}
		}

		[Fact]
		public void InitFailsAndLogsWhenArtworkIsMissing()
		{
			string hud = Game.Game.GetDataFilePath("artwork\\hud.png");
			File.Move(hud, hud + ".away");
			try
			{
				MemoryStream log = new MemoryStream();
				// AutoFlush puts each log line into the stream before the stream is read.
				Game.Game.LogFile = new StreamWriter(log) { AutoFlush = true };
				using (Game.Game game = new Game.Game(false))
					Assert.False(game.Init());
				Assert.Contains("Initialize error", System.Text.Encoding.UTF8.GetString(log.ToArray()));
			}
			finally
			{
				// Puts hud.png back even when an assert fails, so other tests still find it.
				File.Move(hud + ".away", hud);
			}
		}
	}
}
