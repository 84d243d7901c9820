// Example of the map calls the editor side uses: makes a new map, edits a few cells, draws it
// with the texture icons into a PNG and saves it as a level.
// Usage: MapExample TEXTURE_DIR OUT.pmm   (the picture goes to OUT.png)
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using PunkMan.Game;

namespace MapExample
{
	class Program
	{
		static void Main(string[] args)
		{
			string textureDir = args[0];
			string levelFile = args[1];
			const int grid = 16;

			// One icon a texture, in the order of texture.list: a cell's Index picks its icon.
			ImageList icons = new ImageList();
			icons.ImageSize = new Size(grid, grid);
			foreach (string name in File.ReadAllLines(Path.Combine(textureDir, "texture.list")))
				icons.Images.Add(Image.FromFile(Path.Combine(textureDir, name)));

			// Start at 0,0 and End at 6,4; every cell floor, then a wall across the middle.
			Map map = new Map(7, 5);
			foreach (MapCell cell in map.Data)
				cell.Walkable = true;
			for (int x = 1; x < 6; x++)
				map[new Point(x, 2)] = new MapCell(false, 1);
			map.Data[3, 0].Entity = MapCell.EntityType.Rum;
			map.Data[1, 4].Entity = MapCell.EntityType.Absinth;
			map.Data[6, 2].Entity = MapCell.EntityType.Monster;

			using (Bitmap picture = new Bitmap(grid * map.DataWidth, grid * map.DataHeight))
			{
				using (Graphics g = Graphics.FromImage(picture))
					map.RenderToGraphics(g, icons, grid, grid);
				picture.Save(Path.ChangeExtension(levelFile, ".png"), ImageFormat.Png);
			}
			map.Save(levelFile);
			Console.WriteLine("{0}: {1} bottles, {2} monsters", levelFile, map.PickableItemCount(), map.MonsterCount());
		}
	}
}
