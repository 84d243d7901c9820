/*
 * Plays the shipped levels in a real game window built by GameWindow. Tests that need the game
 * loop run it on the test thread through PlayLevel, RunGame or Main. Meanwhile a Keys thread
 * presses keys and watches private fields; its last Escape step waits on an event set only after
 * the loop returns, and the test then joins it. Other tests skip the loop: they move a Player or
 * Monster straight onto a cell and call Render once to run that frame's logic.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using Microsoft.DirectX.Direct3D;
using PunkMan.Game;
using Xunit;

namespace PunkMan.Tests
{
	/// <summary>
	/// The shipped levels: level1 is
	///   #############   y=4
	///   #S.r.a.E#####   y=3
	///   #.#####.#####   y=2
	///   #..........M#   y=1
	///   #############   y=0
	/// and level2 holds two rums and two absinths, drink enough for delirium.
	/// </summary>
	public class PlayTests
	{
		static string Level(string name)
		{
			return Game.Game.GetDataFilePath("maps\\" + name);
		}

		static string PunkModel
		{
			get { return Game.Game.GetDataFilePath("models\\punk.x"); }
		}

		/// <summary>
		/// The player and the level joined as PlayLevel and LoadMap join them.
		/// </summary>
		static Player Load(GameWindow window, string level)
		{
			Player player = new Player(window.Game, window.Display, PunkModel);
			Field.Set(window.Game, "punker", player);
			window.Game.LoadMap(Level(level));
			return player;
		}

		static Map MapOf(Game.Game game)
		{
			return Field.Get<Map>(game, "map");
		}

		static EntityManager Entities(Game.Game game)
		{
			return Field.Get<EntityManager>(game, "entityMgr");
		}

		[Fact]
		public void ArrowKeysMoveIntoOpenCellsOnlyAndEscEndsTheLevel()
		{
			using (GameWindow window = new GameWindow())
			{
				Game.Game game = window.Game;
				Func<Player> punker = () => Field.Get<Player>(game, "punker");
				Point afterWall = Point.Empty;
				bool movedRight = false;
				ManualResetEventSlim ended = new ManualResetEventSlim();
				// Waits for PlayLevel to create the player, then pushes Up for 400 ms against the
				// wall above S and records the position. It then holds Right until the player
				// reaches the open cell (2, 3).
				Thread keys = Keys.Press(
					Keys.Hold(null, () => punker() != null),
					Keys.Hold("Up", Keys.For(400)),
					Keys.Hold(null, () => { afterWall = punker().MapPosition; return true; }),
					Keys.Hold("Right", () => movedRight = punker().MapPosition == new Point(2, 3)),
					Keys.Hold("Escape", () => ended.IsSet));
				Game.Game.LevelEndType end = game.PlayLevel(Level("level1.pmm"), PunkModel);
				// Lets the Escape step release its key and the thread end, so Join does not wait
				// out the 10-second limit.
				ended.Set();
				keys.Join();
				Assert.Equal(Game.Game.LevelEndType.PlayerChicken, end);
				Assert.Equal(new Point(1, 3), afterWall);
				Assert.True(movedRight);
			}
		}

		[Fact]
		public void NewGamePlaysTheLevelsInFileNameOrder()
		{
			using (GameWindow window = new GameWindow())
			{
				Game.Game game = window.Game;
				Func<Map> map = () => Field.Get<Map>(game, "map");
				Map first = null, second = null;
				ManualResetEventSlim ended = new ManualResetEventSlim();
				// Ends the first level from the keys thread once its map exists, then waits until
				// the game holds a different map.
				Thread keys = Keys.Press(
					Keys.Hold(null, () => (first = map()) != null),
					Keys.Hold(null, () => { game.EndLevel(); return true; }),
					Keys.Hold(null, () => (second = map()) != first),
					Keys.Hold("Escape", () => ended.IsSet));
				game.RunGame(LevelsListedOutOfNameOrder());
				ended.Set();
				keys.Join();
				// level1's E is at (7, 3), so level1 is played first although the folder lists
				// level2's file before it.
				Assert.Equal(new Point(7, 3), first.FindEndPoint());
				Assert.Equal(new Point(7, 1), second.FindEndPoint());
			}
		}

		/// <summary>
		/// A folder where the file system lists level2's file before level1's, whose name sorts first.
		/// </summary>
		static string LevelsListedOutOfNameOrder()
		{
			string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
			foreach (char name in "abcdefgh")
				File.WriteAllText(Path.Combine(dir, name + ".pmm"), "");
			// Eight files give the listing a chance to come out of name order. The first pair
			// found with a later-listed name sorting before an earlier one gets level1 under the
			// name that sorts first and level2 under the other. A sorted listing would prove
			// nothing, so it throws.
			string[] listed = Directory.GetFiles(dir, "*.pmm");
			for (int i = 0; i < listed.Length; i++)
				for (int j = i + 1; j < listed.Length; j++)
					if (string.CompareOrdinal(listed[j], listed[i]) < 0)
					{
						foreach (string file in listed)
							File.Delete(file);
						File.Copy(Level("level1.pmm"), listed[j]);
						File.Copy(Level("level2.pmm"), listed[i]);
						return dir;
					}
			throw new InvalidOperationException("The file system lists in name order.");
		}

		[Fact]
		public void LevelIsDrawnInTheWindowsAspectWithAWholeTextureOnEachFace()
		{
			using (GameWindow window = new GameWindow())
			{
				Load(window, "level1.pmm");
				Field.Call(window.Game, "SetupMatrices");
				Microsoft.DirectX.Matrix projection = window.Display.Transform.Projection;
				// For a perspective projection M11 is M22 divided by the aspect ratio, so M22 /
				// M11 must equal width / height to three decimals.
				Assert.Equal((float)window.Game.Width / window.Game.Height, projection.M22 / projection.M11, 3);

				// A strip's first and last vertex are opposite corners of the face.
				CustomVertex.PositionNormalTextured[] v = (CustomVertex.PositionNormalTextured[])Field.Get<VertexBuffer>(MapOf(window.Game), "vertexBuffer").Lock(0, LockFlags.None);
				for (int face = 0; face < 6; face++)
				{
					// For a whole texture both diagonals sum alike: corners with u = 0, 1, 0, 1
					// give 1 + 0 = 0 + 1.
					Assert.Equal(v[face * 4 + 1].Tu + v[face * 4 + 2].Tu, v[face * 4].Tu + v[face * 4 + 3].Tu);
					Assert.Equal(v[face * 4 + 1].Tv + v[face * 4 + 2].Tv, v[face * 4].Tv + v[face * 4 + 3].Tv);
				}
			}
		}

		[Fact]
		public void RumAndAbsinthAreDrunkAndGone()
		{
			using (GameWindow window = new GameWindow())
			{
				Player player = Load(window, "level1.pmm");
				Map map = MapOf(window.Game);
				Assert.Equal(2, map.PickableItemCount());

				player.MapPosition = new Point(3, 3);
				player.Render();
				// The rum adds 10 to both score and alcohol and the absinth 40 more, giving 50.
				Assert.Equal(10, player.Score);
				Assert.Equal(10, player.C2H5OH);
				Assert.Equal(MapCell.EntityType.None, map.Data[3, 3].Entity);

				player.MapPosition = new Point(5, 3);
				player.Render();
				Assert.Equal(50, player.Score);
				Assert.Equal(50, player.C2H5OH);
				Assert.False(map.HasItem());
			}
		}

		[Fact]
		public void EndCellEndsTheLevelOnlyWithNoBottleLeft()
		{
			using (GameWindow window = new GameWindow())
			{
				Player player = Load(window, "level1.pmm");
				player.MapPosition = new Point(7, 3);
				player.Render();
				// Standing on E at (7, 3) with both bottles left keeps the level running; after
				// drinking them the same step ends it.
				Assert.True(Game.Game.running);

				player.MapPosition = new Point(3, 3);
				player.Render();
				player.MapPosition = new Point(5, 3);
				player.Render();
				player.MapPosition = new Point(7, 3);
				player.Render();
				Assert.False(Game.Game.running);
			}
		}

		[Fact]
		public void MonsterMeetingSoberPlayerCostsALifeAndResetsEveryone()
		{
			using (GameWindow window = new GameWindow())
			{
				Player player = Load(window, "level1.pmm");
				Monster monster = Entities(window.Game).Monsters[0];
				player.MapPosition = new Point(2, 3);
				monster.MapPosition = new Point(2, 3);
				monster.Render();

				Assert.Contains("Attack", window.Log);
				// Lives go from 5 to 4, the player returns to S at (1, 3) and the monster to M at
				// (11, 1), and the level keeps running.
				Assert.Equal(4, player.Lives);
				Assert.Equal(new Point(1, 3), player.MapPosition);
				Assert.Equal(new Point(11, 1), Entities(window.Game).Monsters[0].MapPosition);
				Assert.True(Game.Game.running);
			}
		}

		[Fact]
		public void LosingTheLastLifeEndsTheRun()
		{
			using (GameWindow window = new GameWindow())
			{
				Player player = Load(window, "level1.pmm");
				Field.Set(player, "lives", 1);
				Monster monster = Entities(window.Game).Monsters[0];
				monster.MapPosition = player.MapPosition;
				monster.Render();
				Assert.False(player.Alive);
				Assert.False(Game.Game.running);
			}
		}

		[Fact]
		public void InDeliriumThePlayerKillsTheMonster()
		{
			using (GameWindow window = new GameWindow())
			{
				Player player = Load(window, "level2.pmm");
				// The four bottles of level2: two rums and two absinths give 2 * 10 + 2 * 40 = 100
				// score, and the kill adds 150.
				foreach (Point bottle in new[] { new Point(3, 3), new Point(5, 3), new Point(7, 3), new Point(1, 1) })
				{
					player.MapPosition = bottle;
					player.Render();
				}
				Assert.True(player.Delirium);
				ParticleSystem particles = Field.Get<ParticleSystem>(player, "blitkomet");
				// The particle system's vertex buffer being the device's last stream source shows
				// the delirium effect was drawn during that Render.
				Assert.Same(Field.Get<VertexBuffer>(particles, "vb"), Field.Get<VertexBuffer>(window.Display, "streamSource"));

				Monster monster = Entities(window.Game).Monsters[0];
				monster.MapPosition = player.MapPosition;
				monster.Render();
				Assert.True(monster.Killed);
				Assert.Contains("Monster killed", window.Log);
				Assert.Equal(100 + 150, player.Score);
				Assert.Equal(5, player.Lives);
			}
		}

		[Fact]
		public void DeliriumEndsWithADetoxTenSecondsAfterItBegan()
		{
			using (GameWindow window = new GameWindow())
			{
				Player player = Load(window, "level2.pmm");
				// Three of level2's four bottles are not enough for delirium; the fourth, at (1,
				// 1), brings it on.
				foreach (Point bottle in new[] { new Point(3, 3), new Point(5, 3), new Point(7, 3) })
				{
					player.MapPosition = bottle;
					player.Render();
				}
				Assert.False(player.Delirium);
				player.MapPosition = new Point(1, 1);
				player.Render();
				Assert.True(player.Delirium);
				// detoxTime is expected ten seconds after delirium began, with half a second
				// allowed for the time since.
				Assert.InRange(Field.Get<float>(player, "detoxTime") - Game.Game.Time(), 9.5f, 10.0f);

				// Moving detoxTime into the past makes the next Render run the detox: alcohol back
				// to 0 and delirium over.
				Field.Set(player, "detoxTime", Game.Game.Time() - 0.1f);
				player.Render();
				Assert.Equal(0, player.C2H5OH);
				Assert.False(player.Delirium);
			}
		}

		[Fact]
		public void MonsterTurnsTowardASoberPlayerAndAwayInDelirium()
		{
			using (GameWindow window = new GameWindow())
			{
				Player player = Load(window, "level1.pmm");
				Monster monster = Entities(window.Game).Monsters[0];
				monster.MapPosition = new Point(1, 1);
				monster.Render();
				// With the sober player at S, two rows further in y and in the same column, the
				// monster at (1, 1) is expected to face +Z toward it. At alcohol 100 it faces +X
				// along the corridor instead.
				Assert.Equal(1f, monster.Direction.Z);

				window.Game.ResetMap();
				Field.Set(player, "c2h5oh", 100);
				monster = Entities(window.Game).Monsters[0];
				monster.MapPosition = new Point(1, 1);
				monster.Render();
				Assert.Equal(1f, monster.Direction.X);
			}
		}

		[Fact]
		public void FpsShowsFramesPerSecond()
		{
			using (GameWindow window = new GameWindow(true))
			{
				Field.Set(window.Game, "__frames", 600);
				Field.Set(window.Game, "__lastFpsTime", Environment.TickCount - 6000);
				// 600 frames over 6000 ms give 100 frames per second.
				Assert.Equal(100f, (float)Field.Call(window.Game, "FPS"));
			}
		}

		[Fact]
		public void MapOptionPlaysThatLevel()
		{
			// Main makes its own window, so the keys thread finds it through the open forms and
			// waits until it has a player.
			Func<Game.Game> open = () => System.Windows.Forms.Application.OpenForms.Count > 0 ? System.Windows.Forms.Application.OpenForms[0] as Game.Game : null;
			bool played = false;
			ManualResetEventSlim ended = new ManualResetEventSlim();
			Thread keys = Keys.Press(
				Keys.Hold(null, () => open() != null && Field.Get<Player>(open(), "punker") != null),
				Keys.Hold("Right", () => played = Field.Get<Player>(open(), "punker").MapPosition == new Point(2, 3)),
				Keys.Hold("Escape", () => ended.IsSet));
			Game.Game.Main(new[] { "-map", Level("level1.pmm") });
			ended.Set();
			keys.Join();
			Assert.True(played);
			Assert.Contains("Playing level", File.ReadAllText(Game.Game.GetDataFilePath("Log.txt")));
		}

		[Fact]
		public void MapOptionWithoutAFileIsLogged()
		{
			// With no file after -map, the IndexOutOfRangeException is expected in Log.txt rather
			// than thrown out of Main.
			Game.Game.Main(new[] { "-map" });
			Assert.Contains("IndexOutOfRangeException", File.ReadAllText(Game.Game.GetDataFilePath("Log.txt")));
		}
	}
}
