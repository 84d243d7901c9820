/*
 * A single textured quad drifts along a fixed direction at a fixed speed until its death time
 * passes. After that, Dead stays true and both Render and Update return at once. The owning system
 * supplies the vertex buffer and texture, and all its particles share them.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
namespace PunkMan.Game
{
	public class Particle
	{
		private Texture tex;
		private Vector3 position;
		private Vector3 direction;
		private float lastTime = -1f;
		private float deathTime;
		private float speed;
		private Device dev;
		private bool dead;
		private VertexBuffer vb;
		public bool Dead
		{
			get
			{
				return this.dead;
			}
		}
		public Particle(Device dev, VertexBuffer vb, Texture tex, Vector3 pos, Vector3 dir, float speed, float death)
		{
			this.vb = vb;
			this.dev = dev;
			this.tex = tex;
			this.position = pos;
			this.direction = dir;
			this.speed = speed;
			this.deathTime = Game.Time() + death;
		}
		public void Render()
		{
			if (this.dead)
			{
				return;
			}
			Matrix world = this.dev.Transform.World;
			Matrix oldWorld = world;
			world.Multiply(Matrix.Translation(this.position));
			// Keeps the translation but replaces the 3x3 part with a uniform 0.25 scale, which
			// drops any rotation in the current world. The old world is restored after the draw.
			world.M11 = (world.M22 = (world.M33 = 0.25f));
			world.M12 = (world.M13 = 0f);
			world.M21 = (world.M23 = 0f);
			world.M31 = (world.M32 = 0f);
			this.dev.Transform.World = world;
			this.dev.SetTexture(0, this.tex);
			this.dev.SetStreamSource(0, this.vb, 0);
			this.dev.VertexFormat = Microsoft.DirectX.Direct3D.CustomVertex.PositionNormalTextured.Format;
			this.dev.DrawPrimitives(Microsoft.DirectX.Direct3D.PrimitiveType.TriangleStrip, 0, 2);
			this.dev.Transform.World = oldWorld;
		}
		public void Update()
		{
			if (this.dead)
			{
				return;
			}
			// The first call only records the time. Later calls move by direction × speed ×
			// elapsed seconds; for example, speed 5 over 0.02 s moves 0.1 units.
			if (this.lastTime > 0f)
			{
				float delta = Game.Time() - this.lastTime;
				Vector3 v = this.direction;
				v.Multiply(delta * this.speed);
				this.position.Add(v);
			}
			this.lastTime = Game.Time();
			if (this.lastTime > this.deathTime)
			{
				this.dead = true;
			}
		}
	}
}
