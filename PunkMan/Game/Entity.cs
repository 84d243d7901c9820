using System;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using System.Drawing;

namespace PunkMan.Game
{
    /// <summary>
    /// Entity represents a model with textures that can
    /// be rendered with direct3D.
    /// </summary>
    public class Entity
    {
		/// <summary>
		/// Name from which the mesh was loaded.
		/// </summary>
		private string fileName;

		/// <summary>
		/// Referance to the device that will render this entity.
		/// </summary>
		protected Device dev;

		/// <summary>
		/// Mesh of this entity.
		/// </summary>
		protected Mesh model;

		/// <summary>
		/// Mesh materials for this entity.
		/// </summary>
		protected Material[] materialList;

		/// <summary>
		/// Array of the entity textures. 
		/// </summary>
		protected Texture[] textureList;

		/// <summary>
		/// Position of the entity on the map.
		/// </summary>
		protected Vector3 position;

		/// <summary>
		/// Is the model moving
		/// </summary>
		protected bool moving;

		/// <summary>
		/// Position in terms of bubeling map matrix.
		/// </summary>
		protected Point mapPosition;

		/// <summary>
		/// Where is this entity going.
		/// </summary>
		protected Point nextMapPosition;

		/// <summary>
		/// Direction of the entity motion.
		/// </summary>
		protected Vector3 direction;
		
		/// <summary>
		/// Speed of the entyty.
		/// </summary>
		protected float speed = 6.0f;

		/// <summary>
		/// Last time of the update. Used to calculate how far to move.
		/// </summary>
		protected float lastTime = -1;

		/// <summary>
		/// Direction of moving
		/// </summary>
		protected MoveDirection moveDirection;

		/// <summary>
		/// Direction of moving
		/// </summary>
		public enum MoveDirection : int
		{
			/// <summary>
			/// Moving up.
			/// </summary>
			Up=0,
			/// <summary>
			/// Moving down.
			/// </summary>
			Down=2,
			/// <summary>
			/// Moving left.
			/// </summary>
			Left = 3,
			/// <summary>
			/// Moving right.
			/// </summary>
			Right=1
		};

		/// <summary>
		/// Mesh of this entity.
		/// </summary>
		public Mesh Model
		{
			get 
			{
				return model;
			} 
			set
			{
				model = value;
			}
		}

		/// <summary>
		/// Position of the entity on the map.
		/// </summary>
		public Vector3 Position
		{ 
			get 
			{
				return position;
			}
			set 
			{
				position = value;
				// Setting Position also recomputes mapPosition from it, so the world position and
				// the grid cell always change together.
				mapPosition = Map.Convert(value);
			}
		}

		/// <summary>
		/// Is the model moving
		/// </summary>
		public bool Moving 
		{
			get{ return moving;}
			set { moving = value; }
		}

		/// <summary>
		/// Direction of the entity motion.
		/// </summary>
		public Vector3 Direction
		{
			get { return direction; }
		}

		/// <summary>
		/// Position in terms of bubeling map matrix.
		/// </summary>
		public Point MapPosition
		{ 
			get 
			{
				return mapPosition;
			}
			set 
			{
				mapPosition = value;
				// The reverse of Position: setting the cell moves the world position onto that
				// cell's converted coordinates.
				position = Map.Convert(value);
			}
		}

		/// <summary>
		/// Moving speed of the entity model.
		/// </summary>
		public float Speed
		{
			get 
			{
				return speed;
			} 
			set 
			{
				speed = value;
			}
		}



		/// <summary>
		/// Initializes a new instance of the <see cref="Entity"/> class.
		/// </summary>
		/// <param name="dev">Device used to render this entity.</param>
		/// <param name="fileName">Name of the file to load the mesh from.</param>
		/// <remarks>
		/// The entity is found to the position Vector3.Empty.
		/// </remarks>
		public Entity(Device dev, string fileName)
        {
            // This constructor loads its mesh from a file and reloads it on every device reset.
            // The other constructor shares a ready mesh and does not subscribe to resets.
            this.dev = dev;
			this.fileName = fileName;

			//if it is not registered - register it
			dev.DeviceReset += new EventHandler(OnResetDevice);

			//call recreation to init
			OnResetDevice(dev, null);
		}

		/// <summary>
		/// Creates very simple entity.
		/// </summary>
		/// <param name="dev"></param>
		/// <param name="mesh"></param>
		/// <param name="mats"></param>
		/// <param name="texs"></param>
		public Entity(Device dev, Mesh mesh, Material[] mats, Texture[] texs)
		{
			this.dev = dev;
			this.model = mesh;
			this.materialList = mats;
			this.textureList = texs;
		}

		/// <summary>
		/// Loads the mesh from file.
		/// </summary>
		public void OnResetDevice(object sender, EventArgs e)
		{
			// This splits off the directory so texture names in the mesh resolve next to the mesh
			// file. For example "data\models\punk.x" gives l = 6 and prefix "data\models\". With
			// no backslash, LastIndexOf returns -1, so the whole name is taken and prefix is
			// empty.
			int l=fileName.Substring(fileName.LastIndexOf('\\')+1).Length;
			string prefix=fileName.Substring(0,fileName.Length - l);

			Device dev=(Device)sender;

			ExtendedMaterial[] extendedMaterials;

			// The device comes from sender rather than the field, because this runs both from the
			// constructor and from the DeviceReset event.
			model = Mesh.FromFile(fileName,MeshFlags.Managed, dev, out extendedMaterials);

			// Both arrays are sized by the material count. Render draws subset i with texture i,
			// so the indexes must stay aligned.
			textureList = new Texture[extendedMaterials.Length];
			materialList = new Material[extendedMaterials.Length];

			for(int i=0; i < textureList.Length; i++) 
			{
				materialList[i]=extendedMaterials[i].Material3D;

				// A material without a texture file gets a null slot, and its subset is then drawn
				// with no texture bound.
				if(extendedMaterials[i].TextureFilename!=null)
				{
					textureList[i]=TextureLoader.FromFile(dev, prefix + extendedMaterials[i].TextureFilename);
				}
				else
				{
					textureList[i]=null;
				}
			}
		}


		/// <summary>
		/// Renders this entity.
		/// </summary>
		/// <remarks>It is expected that view and projection matrixes are set and
		/// the device have been painted as required.
		/// 
		/// The entity translates itself according to it's Position.
		/// </remarks>
        public virtual void Render()
        {
			// Update runs first so the model is drawn at this frame's position.
			Update();

			//save the world transformation
			Matrix backup=dev.Transform.World;

			float degree=.0f;

			// Down falls through and keeps the rotation at 0. The other directions turn the model
			// a quarter, half or three quarters of a turn about Y.
			switch(moveDirection)
			{
				case MoveDirection.Up:
					degree=(float)Math.PI;
					break;
				case MoveDirection.Left:
					degree = (float)Math.PI/2.0f;
					break;
				case MoveDirection.Right:
					degree = (float)Math.PI*3/2.0f;
					break;
			}

			// Rotation comes before translation, so the model turns about its own origin and is
			// then placed at position.
			dev.Transform.World=Matrix.Multiply(Matrix.RotationY(degree),Matrix.Translation(position));
			for(int i=0; i < materialList.Length; i++) 
			{
				dev.SetTexture(0, textureList[i]);
	            model.DrawSubset(i);
			}
			//restore the default world transformation
			dev.Transform.World = backup;
		}

		/// <summary>
		/// Update the animation or simulation of the entity
		/// </summary>
		protected virtual void Update()
		{
			//if we are not moving we're done!
			if(!moving) return;

			//if this is the first call to Update since we started moving set it
			if(lastTime > 0)
			{
				//calculate how much time has passed since last update and how much we move
				float delta = Math.Abs(Game.Time() - lastTime);
				// The step length is elapsed time times speed. For example 0.05 s at speed 6 moves
				// 0.3 units along direction.
				Vector3 vel = direction;
				vel.Multiply(delta*speed);

				//move entity
				position.Add(vel);

				//check if we reached our destination
				Vector3 nextPos=Map.Convert(nextMapPosition);
				// This is the Manhattan distance to the target cell. Movement ends once the
				// remaining distance is shorter than one step, which snaps the entity onto the
				// cell instead of overshooting it.
				float dist=Math.Abs(nextPos.X - position.X) + Math.Abs(nextPos.Z - position.Z);
				if(dist < vel.Length())
				{
					//finish movement
					mapPosition=nextMapPosition;
					position=Map.Convert(mapPosition);
					moving=false;
					// Resetting to 0 fails the lastTime > 0 test. The first Update of the next
					// move therefore only records the time and does not jump by the time spent
					// standing.
					lastTime=0;
					return;
				}
			}
			//store current time of update
			lastTime=Game.Time();
		}

		/// <summary>
		/// Moves the entity in the direction specified.
		/// </summary>
		/// <param name="dir">Direction of moving.</param>
		/// <remarks>Moving is asynchronous - calling this will start the 
		/// moving of the entity. The entity will keep moving until it manages
		/// to switch to an adjacent square in the map matrix.</remarks>
		public bool MoveTo(MoveDirection dir)
		{
			// A move cannot be redirected mid-way. Callers get false while the entity is still
			// travelling.
			if(moving) return false;

			switch(dir)
			{
				case MoveDirection.Up:
					// Up maps to +Z in the world and to Y + 1 on the grid. Down, Left and Right
					// follow the same pairing.
					direction=new Vector3(0.0f,0.0f,1.0f);
					nextMapPosition.X=mapPosition.X;
					nextMapPosition.Y=mapPosition.Y+1;
					break;
				case MoveDirection.Down:
					direction=new Vector3(0.0f,0.0f,-1.0f);
					nextMapPosition.X=mapPosition.X;
					nextMapPosition.Y=mapPosition.Y-1;
					break;
				case MoveDirection.Left:
					direction=new Vector3(-1.0f,0.0f,0.0f);
					nextMapPosition.X=mapPosition.X-1;
					nextMapPosition.Y=mapPosition.Y;
					break;
				case MoveDirection.Right:
					direction=new Vector3(1.0f,0.0f,0.0f);
					nextMapPosition.X=mapPosition.X+1;
					nextMapPosition.Y=mapPosition.Y;
					break;
			}

			moveDirection=dir;
			moving=true;
			return true;
		}
    }
}
