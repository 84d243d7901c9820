/*
 * Checks Map as a plain data grid with no game window. Each test builds its own Map and sets cells
 * through Data[x, y] or the Point indexer. It then reads them back after a file round trip,
 * through the counting and start/end queries, or as pixels drawn into a bitmap.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PunkMan.Game;
using Xunit;

namespace PunkMan.Tests
{
	public class MapTests
	{
		[Fact]
		public void SavedMapLoadsWithTheSameCells()
		{
			Map map = new Map(4, 3);
			map.Data[1, 1].Walkable = true;
			map.Data[1, 1].Index = 1;
			map.Data[2, 1] = new MapCell(true, 0) { Entity = MapCell.EntityType.Monster };
			map[new Point(3, 0)] = new MapCell(true, 2) { Entity = MapCell.EntityType.Absinth };
			string file = Path.GetTempFileName();
			map.Save(file);

			Map loaded = new Map(1, 1);
			// Load only reads, so another reader may hold the file open.
			using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
				loaded.Load(file);
			// Deleted before the asserts, so a failing assert leaves no temporary file behind.
			File.Delete(file);
			Assert.Equal(4, loaded.DataWidth);
			Assert.Equal(3, loaded.DataHeight);
			for (int x = 0; x < 4; x++)
				for (int y = 0; y < 3; y++)
				{
					Assert.Equal(map.Data[x, y].Walkable, loaded.Data[x, y].Walkable);
					Assert.Equal(map.Data[x, y].Index, loaded.Data[x, y].Index);
					Assert.Equal(map.Data[x, y].Entity, loaded.Data[x, y].Entity);
				}
		}

		[Fact]
		public void NewMapStartsInOneCornerAndEndsInTheOther()
		{
			Map map = new Map(5, 4);
			// For a 5 by 4 map the start is expected at (0, 0) and the end at the opposite corner
			// (4, 3), that is width - 1 and height - 1.
			Assert.Equal(new Point(0, 0), map.FindStartPoint());
			Assert.Equal(new Point(4, 3), map.FindEndPoint());
		}

		[Fact]
		public void BottlesCountOnlyOnWalkableCellsMonstersEverywhere()
		{
			Map map = new Map(3, 3);
			map.Data[0, 1] = new MapCell(true) { Entity = MapCell.EntityType.Rum };
			map.Data[1, 1] = new MapCell(false) { Entity = MapCell.EntityType.Absinth };
			map.Data[2, 1] = new MapCell(true) { Entity = MapCell.EntityType.Monster };
			map.Data[2, 2] = new MapCell(false) { Entity = MapCell.EntityType.Monster };
			// Only the Rum counts, because the Absinth sits on an unwalkable cell; both Monsters
			// count whether walkable or not, and MonsterCount gives an unsigned number.
			Assert.Equal(1, map.PickableItemCount());
			Assert.True(map.HasItem());
			Assert.Equal(2u, map.MonsterCount());

			map.Data[0, 1].Entity = MapCell.EntityType.None;
			Assert.False(map.HasItem());
		}

		[Fact]
		public void SetCellsSharesTheCallersCells()
		{
			MapCell[,] cells = { { new MapCell(false), new MapCell(true) } };
			Map map = new Map(3, 3);
			map.SetCells(cells, 1, 2);
			// The cell is changed after SetCells. The map seeing the Rum shows it keeps the
			// caller's cell objects rather than copies.
			cells[0, 1].Entity = MapCell.EntityType.Rum;
			Assert.Equal(1, map.DataWidth);
			Assert.Equal(2, map.DataHeight);
			Assert.Same(cells[0, 1], map[new Point(0, 1)]);
			Assert.Equal(1, map.PickableItemCount());
		}

		[Fact]
		public void IndexerGivesNullOutsideTheMapAndIgnoresWritesThere()
		{
			Map map = new Map(2, 2);
			// Each point lies one step beyond one edge of the 2 by 2 map; reading it must give
			// null and writing it must not throw.
			foreach (Point outside in new[] { new Point(-1, 0), new Point(2, 0), new Point(0, -1), new Point(0, 2) })
			{
				Assert.Null(map[outside]);
				map[outside] = new MapCell(true);
			}
			Assert.NotNull(map[new Point(1, 1)]);
		}

		[Fact]
		public void RenderToGraphicsDrawsEachCellsIconAndTheGridLines()
		{
			ImageList icons = new ImageList();
			icons.ImageSize = new Size(8, 8);
			foreach (Color color in new[] { Color.Red, Color.Blue })
			{
				Bitmap icon = new Bitmap(8, 8);
				using (Graphics g = Graphics.FromImage(icon))
					g.Clear(color);
				icons.Images.Add(icon);
			}
			Map map = new Map(2, 2);
			map.Data[1, 0].Index = 1;

			Bitmap picture = new Bitmap(16, 16);
			using (Graphics g = Graphics.FromImage(picture))
			{
				g.Clear(Color.White);
				map.RenderToGraphics(g, icons, 8, 8);
			}
			// With 8-pixel cells, pixels (4, 4), (12, 4) and (4, 12) are the centres of cells (0,
			// 0), (1, 0) and (0, 1), so they show icon 0, 1 and 0.
			Assert.Equal(Color.Red.ToArgb(), picture.GetPixel(4, 4).ToArgb());
			Assert.Equal(Color.Blue.ToArgb(), picture.GetPixel(12, 4).ToArgb());
			Assert.Equal(Color.Red.ToArgb(), picture.GetPixel(4, 12).ToArgb());
			// Grid lines are expected at x = 8, y = 8 and x = 0, but none at x = 15, the last
			// column of the right-hand cell, which stays blue.
			Assert.Equal(Color.Black.ToArgb(), picture.GetPixel(8, 4).ToArgb());
			Assert.Equal(Color.Black.ToArgb(), picture.GetPixel(12, 8).ToArgb());
			Assert.Equal(Color.Black.ToArgb(), picture.GetPixel(0, 12).ToArgb());
			Assert.Equal(Color.Blue.ToArgb(), picture.GetPixel(15, 4).ToArgb());
		}
	}
}
