/*
 * Keeps a fixed-size pool of particles around a point, all sharing one unit-square vertex buffer
 * and one texture. Render updates and draws each live particle and puts a fresh one in each dead
 * or empty slot, so the pool respawns for as long as Render is called. Position and Direction can
 * change between frames, but only particles created after a change pick it up.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System;
namespace PunkMan.Game
{
	public class ParticleSystem
	{
		private Particle[] particle;
		private Random randomek;
		private Device dev;
		private Texture blitka;
		private Vector3 position;
		private Vector3 direction;
		private VertexBuffer vb;
		public Vector3 Position
		{
			get
			{
				return this.position;
			}
			set
			{
				this.position = value;
			}
		}
		public Vector3 Direction
		{
			get
			{
				return this.direction;
			}
			set
			{
				this.direction = value;
			}
		}
		public ParticleSystem(Device dev, int count, Vector3 pos, Vector3 dir)
		{
			this.randomek = new Random();
			this.dev = dev;
			// Pool.Default contents are lost on a device reset, so the Created event refills the
			// vertices. The direct call below fills them the first time.
			this.vb = new VertexBuffer(typeof(Microsoft.DirectX.Direct3D.CustomVertex.PositionNormalTextured), 4, dev, Usage.WriteOnly, Microsoft.DirectX.Direct3D.CustomVertex.PositionNormalTextured.Format, Pool.Default);
			this.vb.Created += new System.EventHandler(this.OnDeviceReset);
			this.OnDeviceReset(this.vb, null);
			this.position = pos;
			this.direction = new Vector3();
			// Each axis is reduced to its sign, so (3, -0.5, 0) becomes (1, -1, 0). NewParticle
			// then normalises this to about (0.707, -0.707, 0).
			if (dir.X > 0f)
			{
				this.direction.X = 1f;
			}
			else
			{
				if (dir.X < 0f)
				{
					this.direction.X = -1f;
				}
			}
			if (dir.Y > 0f)
			{
				this.direction.Y = 1f;
			}
			else
			{
				if (dir.Y < 0f)
				{
					this.direction.Y = -1f;
				}
			}
			if (dir.Z > 0f)
			{
				this.direction.Z = 1f;
			}
			else
			{
				if (dir.Z < 0f)
				{
					this.direction.Z = -1f;
				}
			}
			this.blitka = TextureLoader.FromFile(dev, Game.GetDataFilePath("artwork\\particle_blitka.png"));
			this.particle = new Particle[count];
			for (int i = 0; i < count; i++)
			{
				this.particle[i] = this.NewParticle();
			}
		}
		private void OnDeviceReset(object sender, System.EventArgs args)
		{
			VertexBuffer vertexBuffer = (VertexBuffer)sender;
			// Fills four vertices of a unit square at z = 1 in triangle-strip order, all facing
			// -Z. V is flipped so the top of the texture sits at y = 1.
			Microsoft.DirectX.Direct3D.CustomVertex.PositionNormalTextured[] data = (Microsoft.DirectX.Direct3D.CustomVertex.PositionNormalTextured[])vertexBuffer.Lock(0, LockFlags.None);
			data[0].Position = new Vector3(0f, 0f, 1f);
			data[0].Tu = 0f;
			data[0].Tv = 1f;
			data[1].Position = new Vector3(1f, 0f, 1f);
			data[1].Tu = 1f;
			data[1].Tv = 1f;
			data[2].Position = new Vector3(0f, 1f, 1f);
			data[2].Tu = 0f;
			data[2].Tv = 0f;
			data[3].Position = new Vector3(1f, 1f, 1f);
			data[3].Tu = 1f;
			data[3].Tv = 0f;
			for (int i = 0; i < 4; i++)
			{
				data[i].Normal = new Vector3(0f, 0f, -1f);
			}
			vertexBuffer.Unlock();
		}
		private Particle NewParticle()
		{
			// Next(4) % 2 gives each sign even odds. The offset has y ≥ 0 and is normalised, so
			// particles start on a unit half-sphere above Position. Lifetime runs from 0 to 0.495
			// s and speed from 0 to 9.9.
			float signX = (this.randomek.Next(4) % 2 == 0) ? 1 : -1;
			float signZ = (this.randomek.Next(4) % 2 == 0) ? 1 : -1;
			float x = this.randomek.Next(100) * 0.01f * signX;
			float y = this.randomek.Next(100) * 0.01f;
			float z = this.randomek.Next(100) * 0.01f * signZ;
			Vector3 pos = new Vector3(x, y, z);
			pos.Normalize();
			pos.Add(this.position);
			Vector3 dir = this.direction;
			dir.Normalize();
			float death = this.randomek.Next(100) * 0.005f;
			return new Particle(this.dev, this.vb, this.blitka, pos, dir, this.randomek.Next(100) * 0.1f, death);
		}
		public void Render()
		{
			this.dev.RenderState.AlphaBlendEnable = true;
			for (int i = 0; i < this.particle.Length; i++)
			{
				Particle particle = this.particle[i];
				if (particle != null && !particle.Dead)
				{
					particle.Update();
					particle.Render();
				}
				else
				{
					// A replaced slot is not drawn until the next Render.
					this.particle[i] = this.NewParticle();
				}
			}
			this.dev.RenderState.AlphaBlendEnable = false;
		}
	}
}
