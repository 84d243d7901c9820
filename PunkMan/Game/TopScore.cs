/*
 * Keeps a ranked score table, stores it in a data file and draws it in its own full-screen loop
 * that also reads the keyboard. Show lets the user scroll the table until Escape is pressed.
 * ReadName runs the same loop in capture mode and collects letters until Return. The constructor
 * fills in ten defaults and replaces them with the file's contents when the file exists; Store
 * writes the current table back.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
namespace PunkMan.Game
{
	public class TopScore
	{
		private class TopScoreItem
		{
			private string name;
			private int score;
			public string Name
			{
				get
				{
					return this.name;
				}
				set
				{
					this.name = value;
				}
			}
			public int Score
			{
				get
				{
					return this.score;
				}
				set
				{
					this.score = value;
				}
			}
			public TopScoreItem()
			{
				this.name = "PnK";
				this.score = 100;
			}
			public TopScoreItem(int score)
			{
				this.name = "PnK";
				this.score = score;
			}
			/// <summary>
			/// Write(string) puts a length prefix before the text, so each record is that string
			/// followed by a 4-byte score. Load reads them back in the same order.
			/// </summary>
			public void Store(BinaryWriter writer)
			{
				writer.Write(this.name);
				writer.Write(this.score);
			}
			public void Load(BinaryReader reader)
			{
				this.name = reader.ReadString();
				this.score = reader.ReadInt32();
			}
		}
		private ArrayList items;
		private Microsoft.DirectX.Direct3D.Device dev;
		private Microsoft.DirectX.Direct3D.Font font;
		private int active;
		private Game owner;
		private Microsoft.DirectX.DirectInput.Device keyboard;
		private string fileName;
		private bool end;
		private bool capture;
		private int pos;
		private string capString;
		/// <summary>
		/// Reads every record that Save wrote. An empty or cut-off file raises EndOfStreamException,
		/// which is an IOException, so the whole table resets to the defaults.
		/// </summary>
		private void Load(string fileName)
		{
			if (this.items == null)
			{
				this.items = new ArrayList();
			}
			this.items.Clear();
			try
			{
				// The file is closed on a failed read too, or Save could not write it again.
				using (BinaryReader binaryReader = new BinaryReader(new FileStream(fileName, FileMode.Open)))
				{
					do
					{
						TopScoreItem topScoreItem = new TopScoreItem();
						topScoreItem.Load(binaryReader);
						this.items.Add(topScoreItem);
					}
					while (binaryReader.BaseStream.Position < binaryReader.BaseStream.Length);
				}
			}
			catch (IOException)
			{
				this.New();
			}
		}
		private void Save(string fileName)
		{
			try
			{
				// FileMode.Create replaces any earlier file, and an IOException is ignored.
				BinaryWriter binaryWriter = new BinaryWriter(new FileStream(fileName, FileMode.Create));
				for (int i = 0; i < this.items.Count; i++)
				{
					TopScoreItem topScoreItem = (TopScoreItem)this.items[i];
					topScoreItem.Store(binaryWriter);
				}
				binaryWriter.Close();
			}
			catch (IOException)
			{
			}
		}
		public void Store()
		{
			this.Save(this.fileName);
		}
		private void New()
		{
			if (this.items == null)
			{
				this.items = new ArrayList();
			}
			this.items.Clear();
			for (int i = 0; i < 10; i++)
			{
				// The defaults run from 2500 down to 2410 in steps of 10.
				this.items.Add(new TopScoreItem((250 - i) * 10));
			}
		}
		public TopScore(Game owner, Microsoft.DirectX.Direct3D.Device dev, Microsoft.DirectX.DirectInput.Device keyb)
		{
			this.capString = "";
			this.owner = owner;
			this.dev = dev;
			this.keyboard = keyb;
			this.font = new Microsoft.DirectX.Direct3D.Font(dev, new System.Drawing.Font("Arial", 12f));
			this.New();
			this.fileName = Game.GetDataFilePath("hall-of-fame.dat");
			if (File.Exists(this.fileName))
			{
				this.Load(this.fileName);
			}
		}
		public void Put(string name, int score)
		{
			TopScoreItem topScoreItem = new TopScoreItem();
			topScoreItem.Name = name;
			topScoreItem.Score = score;
			// Inserts the new entry before the first lower score. A tie goes after the existing
			// equal entries, and a score not above the last entry is not added. The table grows by
			// one with each insert.
			for (int i = 0; i < this.items.Count; i++)
			{
				if (score > ((TopScoreItem)this.items[i]).Score)
				{
					this.items.Insert(i, topScoreItem);
					return;
				}
			}
		}
		private void Render()
		{
			if (this.dev == null)
			{
				return;
			}
			if (this.items == null)
			{
				return;
			}
			this.dev.Clear(ClearFlags.Target | ClearFlags.ZBuffer, System.Drawing.Color.Black, 1f, 0);
			this.dev.BeginScene();
			this.dev.Transform.World = Matrix.Identity;
			this.dev.RenderState.Lighting = false;
			this.dev.RenderState.ZBufferEnable = false;
			this.dev.Transform.World = Matrix.Identity;
			this.dev.Transform.View = Matrix.Identity;
			this.dev.Transform.Projection = Matrix.OrthoLH(this.owner.Width, this.owner.Height, 0f, 1f);
			int row = 0;
			// Draws fifty rows starting at active and wraps by the item count, so a ten-entry
			// table appears five times. C# % keeps the sign of the left operand: active -3 gives
			// index -3, which is corrected to 7.
			for (int i = this.active; i < this.active + 50; i++)
			{
				int index = i % this.items.Count;
				if (index < 0)
				{
					index += this.items.Count;
				}
				TopScoreItem topScoreItem = (TopScoreItem)this.items[index];
				// Rows start at 20 × Height / 600 + 20 pixels and are 20 pixels apart; on a
				// 600-pixel-high window the first row is at 40.
				this.font.DrawText(null, index + 1 + ": " + topScoreItem.Name, new System.Drawing.Rectangle(10, 20 * this.owner.Height / 600 + row * 20 + 20, 100, 100), DrawTextFormat.None, System.Drawing.Color.LightGreen);
				this.font.DrawText(null, topScoreItem.Score + "", new System.Drawing.Rectangle(400, 20 * this.owner.Height / 600 + row * 20 + 20, 100, 100), DrawTextFormat.Right, System.Drawing.Color.LightGreen);
				row++;
			}
			if (this.capture)
			{
				this.font.DrawText(null, "Enter Ya Name: " + this.capString, new System.Drawing.Rectangle(0, 0, this.owner.Width, 100), DrawTextFormat.Center, System.Drawing.Color.Red);
			}
			this.dev.EndScene();
			this.dev.Present();
		}
		private void HandleEvents()
		{
			// The 0.1 s wait spaces out the keyboard samples. A held key reads as down in every
			// sample, so it adds one letter per sample.
			float start = Game.Time();
			while (Game.Time() < start + 0.1f)
			{
			}
			KeyboardState currentKeyboardState = this.keyboard.GetCurrentKeyboardState();
			if (this.capture)
			{
				// The three ranges follow DirectInput's scan-code order along the keyboard's
				// letter rows: Q to P, A to L and Z to M. Each Key name is the letter itself, so
				// ToString appends that letter.
				for (Key key = Key.Q; key <= Key.P; key++)
				{
					if (currentKeyboardState[key])
					{
						this.capString += key.ToString();
						this.pos++;
					}
				}
				for (Key key = Key.A; key <= Key.L; key++)
				{
					if (currentKeyboardState[key])
					{
						this.capString += key.ToString();
						this.pos++;
					}
				}
				for (Key key = Key.Z; key <= Key.M; key++)
				{
					if (currentKeyboardState[key])
					{
						this.capString += key.ToString();
						this.pos++;
					}
				}
				if (currentKeyboardState[Key.Return])
				{
					this.end = true;
				}
				if ((currentKeyboardState[Key.Back] || currentKeyboardState[Key.Delete]) && this.capString.Length > 0)
				{
					this.capString = this.capString.Remove(this.capString.Length - 1);
					return;
				}
			}
			else
			{
				if (currentKeyboardState[Key.UpArrow])
				{
					this.active--;
				}
				else if (currentKeyboardState[Key.DownArrow])
				{
					this.active++;
				}
				else if (currentKeyboardState[Key.Escape])
				{
					this.end = true;
				}
				// Beyond ±100, the offset moves back by one table length to keep it bounded;
				// Render's wrapping hides the shift.
				if (this.active < -100)
				{
					this.active += this.items.Count;
				}
				if (this.active > this.items.Count + 100)
				{
					this.active -= this.items.Count;
				}
			}
		}
		public void Show()
		{
			this.end = false;
			this.capture = false;
			while (!this.end)
			{
				this.HandleEvents();
				this.Render();
				float start = Game.Time();
				// Busy-waits 10 ms after each frame; ReadName waits 75 ms instead.
				while (start + 0.01 > Game.Time())
				{
				}
			}
		}
		public int MinScore()
		{
			if (this.items == null || this.items.Count <= 0)
			{
				return 0;
			}
			// The last entry is the lowest as long as the table stays in descending order, which
			// New and Put maintain.
			return ((TopScoreItem)this.items[this.items.Count - 1]).Score;
		}
		public string ReadName()
		{
			this.end = false;
			this.capString = "";
			this.capture = true;
			while (!this.end)
			{
				this.HandleEvents();
				this.Render();
				float start = Game.Time();
				while (start + 0.075 > Game.Time())
				{
				}
			}
			this.capture = false;
			return this.capString;
		}
	}
}
