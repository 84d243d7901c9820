/*
 * Moves an enemy across the map and raises OnAttack when it shares a map cell with the player.
 * Each Update scores the four neighbouring directions, using CanSeePlayer to look in a straight
 * line along each open one. It then steers through MoveTo before the base Entity update runs. The
 * player and the map are shared references that it reads every frame, and Killed only hides the
 * monster in Render.
 */
using Microsoft.DirectX.Direct3D;
using System;
using System.Drawing;
namespace PunkMan.Game
{
	public class Monster : Entity
	{
		protected Player player;
		protected Map map;
		protected bool killed;
		public event Game.GameEventHandler OnAttack;
		public bool Killed
		{
			get
			{
				return this.killed;
			}
			set
			{
				this.killed = value;
			}
		}
		public Monster(Device dev, Map map, Mesh mesh, Material[] mat, Texture[] tex, Player player) : base(dev, mesh, mat, tex)
		{
			this.moving = false;
			this.map = map;
			this.player = player;
		}
		/// <summary>
		/// Steps from the monster's own cell by (dx, dy) until it reaches a null or unwalkable cell
		/// or the map edge. The start cell is checked first, so a player on the same cell always
		/// counts as seen.
		/// </summary>
		protected bool CanSeePlayer(int dx, int dy)
		{
			Point point = Map.Convert(this.position);
			MapCell cell = this.map[point];
			int x = point.X;
			int y = point.Y;
			while (cell != null && cell.Walkable)
			{
				if (this.player.MapPosition.X == x && this.player.MapPosition.Y == y)
				{
					return true;
				}
				x += dx;
				y += dy;
				if (x < 0 || x >= this.map.DataWidth || y < 0 || y >= this.map.DataHeight)
				{
					break;
				}
				cell = this.map.Data[x, y];
			}
			return false;
		}
		protected override void Update()
		{
			bool playerSeen = false;
			int bestScore = 0;
			Entity.MoveDirection bestDirection = Entity.MoveDirection.Up;
			// Adding 2 modulo 4 is taken as the opposite direction: value 1 gives 3, and value 3
			// gives 1.
			Entity.MoveDirection reverse = (Entity.MoveDirection)(((int)this.moveDirection + 2) % 4);
			for (int i = 0; i < 4; i++)
			{
				Point point = Map.Convert(this.position);
				Entity.MoveDirection candidate = (Entity.MoveDirection)i;
				int dx = 0;
				int dy = 0;
				switch (candidate)
				{
				case Entity.MoveDirection.Up:
					point.Y++;
					dy++;
					break;
				case Entity.MoveDirection.Down:
					point.Y--;
					dy--;
					break;
				case Entity.MoveDirection.Left:
					point.X--;
					dx--;
					break;
				case Entity.MoveDirection.Right:
					point.X++;
					dx++;
					break;
				}
				MapCell cell = this.map[point];
				int score = 0;
				if (cell != null && cell.Walkable)
				{
					score = 100;
				}
				// Worked scores: an open forward cell gets 102, an open side cell 100 and the open
				// reverse 95. Seeing the player along a side raises it to 110, or lowers it to 90
				// under Delirium, so the monster chases or avoids. A blocked current direction
				// still scores 2, so with no open neighbour the monster keeps its heading.
				if (score > 0 && this.CanSeePlayer(dx, dy))
				{
					if (this.player.Delirium)
					{
						score -= 10;
					}
					else
					{
						score += 10;
					}
					playerSeen = true;
				}
				if (candidate == this.moveDirection)
				{
					score += 2;
				}
				if (candidate == reverse)
				{
					score -= 5;
				}
				if (bestScore < score)
				{
					bestScore = score;
					bestDirection = candidate;
				}
			}
			// Part way through a step, the monster changes course only when it sees the player.
			if (!this.moving || playerSeen)
			{
				this.MoveTo(bestDirection);
			}
			if (this.player.MapPosition.Equals(this.mapPosition) && this.OnAttack != null)
			{
				this.OnAttack(this, this.mapPosition.X, this.mapPosition.Y);
			}
			base.Update();
		}
		public override void Render()
		{
			if (this.killed)
			{
				return;
			}
			base.Render();
		}
	}
}
