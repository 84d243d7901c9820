/*
 * Tracks the player's lives, score and a drink counter, reacting each Update to the map cell
 * underneath. Stepping on a drink cell raises OnItemPicked, which the player handles itself: it
 * adds to the score and the counter, plays a sound and clears the cell. When the counter reaches
 * 100, Delirium turns on. A 10-second timer starts, after which Update resets the counter, and
 * Render draws a particle trail.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System;
namespace PunkMan.Game
{
	public class Player : Entity
	{
		protected Map map;
		protected int c2h5oh;
		public bool delirium;
		protected int score;
		private Game owner;
		protected int lives;
		private ParticleSystem blitkomet;
		public event Game.GameEventHandler OnItemPicked;
		protected readonly int __delirium = 100;
		private float lastSoundPlay;
		private float detoxTime = -1f;
		public Map Map
		{
			set
			{
				this.map = value;
			}
		}
		public int C2H5OH
		{
			get
			{
				return this.c2h5oh;
			}
		}
		public bool Delirium
		{
			get
			{
				return this.c2h5oh >= this.__delirium;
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
		public bool Alive
		{
			get
			{
				return this.lives > 0;
			}
		}
		public int Lives
		{
			get
			{
				return this.lives;
			}
		}
		public void Killed()
		{
			if (this.lives > 0)
			{
				this.lives--;
			}
			this.Detox();
		}
		public Player(Game owner, Device dev, string fileName) : base(dev, fileName)
		{
			this.lives = 5;
			this.owner = owner;
			this.OnItemPicked += new Game.GameEventHandler(this.OnItemPickedHandler);
			this.blitkomet = new ParticleSystem(dev, 10000, this.position, this.direction);
		}
		public void Detox()
		{
			this.c2h5oh = 0;
		}
		protected override void Update()
		{
			MapCell cell = this.map[this.mapPosition];
			if (cell.Entity == MapCell.EntityType.Absinth || cell.Entity == MapCell.EntityType.Rum)
			{
				if (OnItemPicked != null)
				{
					this.OnItemPicked(this, this.mapPosition.X, this.mapPosition.Y);
				}
			}
			// The level ends only once the map reports that no items are left.
			if (cell.Entity == MapCell.EntityType.End && !this.map.HasItem())
			{
				this.owner.EndLevel();
			}
			if (this.detoxTime > 0f && this.detoxTime < Game.Time())
			{
				this.Detox();
				this.detoxTime = -1f;
			}
			base.Update();
		}
		public override void Render()
		{
			if (!this.Alive)
			{
				return;
			}
			this.blitkomet.Position = this.position;
			// While the player is moving, the trail gets a zero direction; while standing, it
			// follows the facing direction.
			if (this.moving)
			{
				this.blitkomet.Direction = new Vector3(0f, 0f, 0f);
			}
			else
			{
				this.blitkomet.Direction = this.direction;
			}
			base.Render();
			if (this.Delirium)
			{
				this.blitkomet.Render();
			}
			// lastSoundPlay is updated on every Render. So while frames come less than a second
			// apart, the Blinker sound is requested every frame during Delirium.
			if (this.Delirium && this.lastSoundPlay > 0f && Game.Time() < this.lastSoundPlay + 1f)
			{
				this.owner.SFXPlay(SoundFX.SFX.Blinker);
			}
			this.lastSoundPlay = Game.Time();
		}
		protected void OnItemPickedHandler(object sender, int x, int y)
		{
			MapCell.EntityType entity = this.map.Data[x, y].Entity;
			// While a reset is pending, drinks still add to the score but not to the counter.
			// Example with absinth: the counter goes 40, 80, 120, and the third drink turns on
			// Delirium and starts the timer.
			if (!(this.detoxTime > 0f))
			{
				this.c2h5oh += ((entity == MapCell.EntityType.Rum) ? 10 : 40);
				if (this.Delirium)
				{
					this.detoxTime = Game.Time() + 10f;
				}
				// Each counted drink replaces the trail with a new 1000-particle system at the
				// current position.
				this.blitkomet = new ParticleSystem(this.dev, 1000, this.position, this.direction);
			}
			this.score += ((entity == MapCell.EntityType.Rum) ? 10 : 40);
			this.owner.SFXPlay((entity != MapCell.EntityType.Rum) ? SoundFX.SFX.Absinth : SoundFX.SFX.Rum);
			// Clearing the cell stops the next Update from raising the event again.
			this.map.Data[x, y].Entity = MapCell.EntityType.None;
		}
		public void PlayerKillMonster()
		{
			this.score += 150;
		}
	}
}
