using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Key = Microsoft.DirectX.DirectInput.Key;
using KeyboardState = Microsoft.DirectX.DirectInput.KeyboardState;
using System.IO;
using System.Collections;

namespace PunkMan.Game
{
	/// <summary>
	/// Central game component.
	/// </summary>
	public class Game : Form
	{
		/// <summary>
		/// When set, PlayerDeath returns at once and the player cannot lose lives.
		/// </summary>
		static bool god=false;

		bool fps;

		/// <summary>
		/// Device into which we render
		/// </summary>
		Device display = null;

		/// <summary>
		/// default keyboard device
		/// </summary>
		Microsoft.DirectX.DirectInput.Device keyboard;

		/// <summary>
		/// View of the the vertex buffer we'll create
		/// </summary>
		VertexBuffer data;

		/// <summary>
		/// Is the game running.
		/// </summary>
		public static bool running=true;

		/// <summary>
		/// Is the game paused
		/// </summary>
		public static bool paused=false;

		/// <summary>
		/// Lenth of the pause
		/// </summary>
		static float pauseDelta=.0f;

		/// <summary>
		/// the game model
		/// </summary>
		Map map;

		/// <summary>
		/// The punker the gamer is playing with.
		/// </summary>
		Player punker;

		/// <summary>
		/// Manages the monsters and game items.
		/// </summary>
		EntityManager entityMgr;

		/// <summary>
		/// Picture template used for HUD creaation.
		/// </summary>
		/// <para>
		/// Upper left corner of the template is (63,18) and the size is (21,35)
		/// </para>
		Bitmap hudTemplate;

		/// <summary>
		/// Sound effects.
		/// </summary>
		SoundFX sfx;

		/// <summary>
		/// Background music when playing.
		/// </summary>
		Jukebox jukebox;

		/// <summary>
		/// Topscore handler
		/// </summary>
		TopScore topscore;

		/// <summary>
		/// All the textures used.
		/// </summary>
		TextureManager texMgr;

		Vector3 camPos;
		float camLastTime=-1f;

		bool fullscreen;
		bool __fullscreen;
		bool __switchKey;
		bool __musicKey;

		public delegate void GameEventHandler(object sender, int x, int y);

		public void SFXPlay(SoundFX.SFX sfx)
		{
			this.sfx.Play(sfx);
		}

		public Game(bool showFps)
		{
			// Sound and music are created here, before Init, so they exist before the Direct3D
			// device does.
			fps=showFps;

			this.ClientSize=new Size(800,600);
			this.Text="Punk Man X1";

			//we need to initialize the sound - otherways we could
			//loose it if we're not lucky
			//here we have to check which device do we use and create
			//direct sound device
			string[] sounds = new string[5] {
				"bozkov.wav", "absinth.wav", "killed.wav", "killing.wav", "bliti.wav"
			};
			//create the sounds
			this.sfx=new SoundFX(this, GetDataFilePath("sound"), sounds);
			//and set sounds volume
			this.sfx.Volume=-1500;

			jukebox = new Jukebox();
			jukebox.PlaylistFromDirectory(GetDataFilePath("music"));
			jukebox.Play();
			jukebox.Volume=-1500;
		}

		public  bool Init()
		{ 
			try
			{
				// create a keyboard device
				keyboard = new Microsoft.DirectX.DirectInput.Device(Microsoft.DirectX.DirectInput.SystemGuid.Keyboard);
				// The keyboard must be acquired before GetCurrentKeyboardState is called in
				// HandleEvents.
				keyboard.Acquire();

				//create the damn video device
				PresentParameters presentParams = new PresentParameters();
				presentParams.EnableAutoDepthStencil=true;
				presentParams.AutoDepthStencilFormat = DepthFormat.D16;
				// Unknown lets a windowed device use the current desktop format.
				presentParams.BackBufferFormat = Format.Unknown;

				presentParams.Windowed=true;
				presentParams.SwapEffect = SwapEffect.Discard;			// throw away the old frames when usining double buffering

				// The device is tied to this form, so the form must exist before Init is called.
				display = new Device(0,DeviceType.Hardware,  this, CreateFlags.SoftwareVertexProcessing, presentParams);

				//it'll handle creation of device variables because Create will call that automaticaly
				display.DeviceReset += new EventHandler(this.OnResetDevice);

				//it will only initialize Device specific
				OnCreateDevice(display, null);
				//and resources
				OnResetDevice(display, null);

				//initialize the hud
				InitHUD();
			}
			catch(Exception e)
			{
				Game.LogFile.WriteLine("Initialize error: {0}",e.ToString());
				return false;
			}

			return true;
		}

		/// <summary>
		/// Call when direct3d device is created
		/// </summary>
		public void OnCreateDevice(object sender, EventArgs args)
		{
			Device dev=(Device)sender;

			//do initialiaztion here - indipendent of the device parameters
			data=new VertexBuffer(typeof(CustomVertex.PositionNormalTextured), 100, dev, Usage.WriteOnly, CustomVertex.PositionNormalTextured.Format, Pool.Default);
			data.Created += new EventHandler(OnCreateData);

			//init the buffer
			OnCreateData(data, null);
		}

		/// <summary>
		/// Call when device is reset
		/// </summary>
		public void OnResetDevice(object sender, EventArgs args)
		{
			Device dev=(Device)sender;

			//do initialization here - it is dependent from the device parameters
			dev.RenderState.CullMode = Cull.None;					
			dev.RenderState.ZBufferEnable = true;

			dev.RenderState.Lighting = true;						//enable the light

			// A new TextureManager is built on every reset, replacing the previous one.
			texMgr=new TextureManager(display, GetDataFilePath("textures"));
		}

		/// <summary>
		/// fill the points of the cylinder 
		/// </summary>
		public void OnCreateData(object sender, EventArgs args)
		{
			VertexBuffer bufferToFill=(VertexBuffer)sender;

			CustomVertex.PositionNormalTextured[] vert=(CustomVertex.PositionNormalTextured[])bufferToFill.Lock(0,0);

			//compute the vertices for a cylinder with 49 slices - y stretches from -1 to 1
			for(int j=0; j < 50; j++)
			{
				// Dividing by 49 makes j = 0 and j = 49 land at 0 and 2π. The seam is duplicated
				// so Tu can run from 0 to 1 without wrapping.
				float angle = ( 2 * (float)Math.PI * j) / (50-1);
	
				vert[2*j].Position = new Vector3( (float)Math.Sin(angle), -1, (float)Math.Cos(angle));
				vert[2*j].Normal   = new Vector3( (float)Math.Sin(angle), 0, (float)Math.Cos(angle));
				vert[2*j].Tu       = (float)j/(50-1);
				vert[2*j].Tv       = 1.0f;

				vert[2*j+1].Position = new Vector3( (float)Math.Sin(angle), 1, (float)Math.Cos(angle));
				vert[2*j+1].Normal   = new Vector3( (float)Math.Sin(angle), 0, (float)Math.Cos(angle));
				vert[2*j+1].Tu       = (float)j/(50-1);
				vert[2*j+1].Tv       = 0.0f;
			}

			bufferToFill.Unlock();
		}

		/// <summary>
		/// Sets the current direct3d device matrixes.
		/// </summary>
		void SetupMatrices()
		{
			//Moves camera to follow punker.
			if(camLastTime < 0)
			{
				// On the first frame the camera jumps straight to its offset. After that it eases
				// toward the target.
				camPos = new Vector3(-10.0f,15.0f,-10.0f);
				camPos.Add(punker.Position);
			}
			else
			{
				Vector3 pos;
				if(punker.Delirium)
					pos = new Vector3(-7.0f, 10.0f, -7.0f);
				else
					pos = new Vector3(-10.0f,15.0f,-10.0f);
				pos.Add(punker.Position);
				// dt is capped at 1 so Lerp never moves past the target. For example dt = 0.1
				// covers 10% of the remaining gap in that frame.
				float dt = Time() - camLastTime;
				if(dt > 1.0f)
					dt = 1.0f;
				camPos = Vector3.Lerp(camPos, pos, dt);
			}
			camLastTime = Time();
			Vector3 target = punker.Position;

			// Set transformations
			display.Transform.View = Matrix.LookAtLH(
				camPos,
				target,
				new Vector3(0.0f, 1.0f, 0.0f)
				);
			// The height guard prevents a division by zero while the window is minimised.
			float aspect = ((float)Width / (Height > 0 ? Height : 1));
			display.Transform.Projection = Matrix.PerspectiveFovLH(
				(float)Math.PI / 4,	// 45 degree
				aspect,			//aspect ratio
				1.0f, 100.0f);		// near and far clipping
		}

		/// <summary>
		/// Sets the current direct3d device lights.
		/// </summary>
		void SetupLights()
		{
			//set material props, flat white
			Material mtrl = new Material();
			Color color=Color.White;
			mtrl.Diffuse = color;
			mtrl.Ambient = color;
			display.Material = mtrl;

			//set lighting props - directional w/ white diffuse, dim ambient
			display.RenderState.Ambient = Color.LightGray;
			display.Lights[0].Type = LightType.Directional;
			display.Lights[0].Diffuse = Color.White;
			display.Lights[0].Specular = Color.Yellow;
			display.Lights[0].Position = punker.Position;
			display.Lights[0].Direction = new Vector3(0.0f, -1.0f, 0.0f);

			display.Lights[0].Enabled = true;
		}

		/// <summary>
		/// Sets the current direct3d device textures.
		/// </summary>
		void SetupTexture()
		{
			display.TextureState[0].ColorOperation = TextureOperation.Modulate;
			display.TextureState[0].ColorArgument1 = TextureArgument.TextureColor;
			display.TextureState[0].ColorArgument2 = TextureArgument.Diffuse;
			display.TextureState[0].AlphaOperation = TextureOperation.Disable;
			display.SamplerState[0].MagFilter = TextureFilter.Linear;
			display.SamplerState[0].MinFilter = TextureFilter.Linear;
			display.RenderState.AlphaBlendEnable = false;
		}

		/// <summary>
		/// Calls when form is to be painted.
		/// </summary>
		protected override void OnPaint(PaintEventArgs args)
		{
			Render();
		}

		protected bool HandleEvents()
		{
			KeyboardState state = keyboard.GetCurrentKeyboardState();

			//move the punker with the arrow keys if the square is walkable
			Point punkerMapPos = punker.MapPosition;
			// Each arrow key tests the neighbouring cell. A null cell is outside the map and
			// blocks the move. MoveTo refuses while the player is moving, so among keys pressed
			// together the first accepted one in the order Left, Right, Up, Down wins.
			if(state[Key.Left])
			{
				punkerMapPos.X--;
				if(map[punkerMapPos]!=null && map[punkerMapPos].Walkable)
				{
					punker.MoveTo(Entity.MoveDirection.Left);
				}
			}
			if(state[Key.Right])
			{
				punkerMapPos = punker.MapPosition;
				punkerMapPos.X++;
				if(map[punkerMapPos]!=null && map[punkerMapPos].Walkable)
				{
					punker.MoveTo(Entity.MoveDirection.Right);
				}
			}
			if(state[Key.Up])
			{
				punkerMapPos = punker.MapPosition;
				punkerMapPos.Y++;
				if(map[punkerMapPos]!=null && map[punkerMapPos].Walkable)
				{
					punker.MoveTo(Entity.MoveDirection.Up);
				}
			}
			if(state[Key.Down])
			{
				punkerMapPos = punker.MapPosition;
				punkerMapPos.Y--;
				if(map[punkerMapPos]!=null && map[punkerMapPos].Walkable)
				{
					punker.MoveTo(Entity.MoveDirection.Down);
				}
			}
			if(state[Key.Escape])
			{
				return false;
			}
			// This is polled every frame, so the switch and the track keys act only when they were
			// up at the previous poll: one press, one switch or one track.
			bool switchKey=(state[Key.Return] && state[Key.LeftAlt])|| state[Key.F];
			if(switchKey && !__switchKey)
			{
				fullscreen=!fullscreen;
				SwitchFullscreen();
			}
			__switchKey=switchKey;
			if(state[Key.N] && !__musicKey)
			{
				jukebox.Next();
			}
			else if(state[Key.M] && !__musicKey)
			{
				jukebox.Prev();
			}
			__musicKey=state[Key.N] || state[Key.M];
			return true;
		}

		private void SwitchFullscreen()
		{
			// The switch only acts when the requested mode differs from the last applied one,
			// recorded in __fullscreen.
			if(__fullscreen != fullscreen)
			{
				__fullscreen = fullscreen;
				/////////  enter full/fullscreen
				PresentParameters presentParams = new PresentParameters();
				presentParams.EnableAutoDepthStencil=true;
				presentParams.AutoDepthStencilFormat = DepthFormat.D16;
				presentParams.BackBufferFormat = Format.Unknown;

				presentParams.Windowed=!fullscreen;

				presentParams.SwapEffect = SwapEffect.Discard;
				display.Reset(presentParams);

				LogFile.WriteLine("fullscreen switch");
			}
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && (display != null))
				display.Dispose();
			display = null;
			base.Dispose (disposing);
		}

		/// <summary>
		/// Initializes the HUD
		/// </summary>
		private void InitHUD()
		{
			vbHUD = new VertexBuffer(typeof(CustomVertex.PositionNormalTextured), 4, display,
				Usage.WriteOnly, CustomVertex.PositionNormalTextured.Format, Pool.Default);
			vbHUD.Created+=new EventHandler(OnCreateHUDVertexBuffer);
			OnCreateHUDVertexBuffer(vbHUD, null);

			//create texture for the front
			hudTex = TextureLoader.FromFile(display, GetDataFilePath("artwork\\hud.png"));
			hudTemplate = new Bitmap(GetDataFilePath("artwork\\hud.png").Replace('\\', Path.DirectorySeparatorChar));

			hudPointTex = TextureLoader.FromFile(display, GetDataFilePath("artwork\\hud_point.png"));
			hudLiveTex = TextureLoader.FromFile(display, GetDataFilePath("artwork\\hud_live.png"));

			HudFont = new Microsoft.DirectX.Direct3D.Font(display, new System.Drawing.Font("Arial", 12));
		}
		
		/// <summary>
		/// Initializes the HUD vertex buffer.
		/// </summary>
		private void OnCreateHUDVertexBuffer(object sender, EventArgs args)
		{
			VertexBuffer buff=(VertexBuffer)sender;
			CustomVertex.PositionNormalTextured[] verts=(CustomVertex.PositionNormalTextured[])buff.Lock(0,0);

			//cretae model - 0,0,1 to 1,1,1 - we will set the world transform
			//here

			verts[0].Position = new Vector3(0,0,1);
			verts[0].Tu=0;
			verts[0].Tv=1;
			verts[1].Position = new Vector3(1,0,1);
			verts[1].Tu=1;
			verts[1].Tv=1;

			verts[2].Position = new Vector3(0,1,1);
			verts[2].Tu=0;
			verts[2].Tv=0;

			verts[3].Position = new Vector3(1,1,1);
			verts[3].Tu=1;
			verts[3].Tv=0;

			for(int i=0; i < 4; i++)
			{
				verts[i].Normal = new Vector3(0,0,-1);
			}

			buff.Unlock();
		}

		/// <summary>
		/// Gets the path to file in the data directory.
		/// </summary>
		/// <param name="name">Name of the file to get path to.</param>
		/// <returns>Returns the path to file in the data directory.</returns>
		/// <remarks>This is used to ensure embeding into movie makes
		/// no dependencies to the absolute path of the file.</remarks>
		public static string GetDataFilePath(string name)
		{
			string sp = Application.StartupPath;
			// The data directory is searched in order: one level up, then three, then four. The
			// four-level path is returned even if it does not exist.
			string pth=sp + @"\..\data";
			string pth1=sp + @"\..\..\..\data";
			string pth2=sp + @"\..\..\..\..\data";

			if(Directory.Exists(pth))
				return pth+@"\"+name;
			if(Directory.Exists(pth1))
				return pth1+@"\"+name;

			return pth2+@"\"+name;
		}


		int __frames=0;
		float __lastFps=.0f;
		int __lastFpsTime=Environment.TickCount;
		private float FPS()
		{
			int now = Environment.TickCount;
			// Frames per second over the last period, recomputed only once more than 5000 ms have
			// passed, so the displayed value changes at most every 5 seconds.
			if(__lastFpsTime + 5000 < now)
			{
				__lastFps = (float)__frames*1000.0f/(float)(now-__lastFpsTime);
				__lastFpsTime = now;
				__frames = 0;
			}

			__frames++;
			return (float)Math.Round(__lastFps);
		}

		#region HUD

		VertexBuffer vbHUD;
		Texture hudPointTex;
		Texture hudLiveTex;
		/// <summary>
		/// Font used to show score in the HUD.
		/// </summary>
		Microsoft.DirectX.Direct3D.Font HudFont;

		/// <summary>
		/// Texture of the front of the hud.
		/// </summary>
		Texture hudTex;

		/// <summary>
		/// Renders the player HUD
		/// </summary>
		public void RenderHUD()
		{
			//because this call will set directly device projection no Projection matrix needs to be set before this call!!
			display.Transform.Projection = Matrix.OrthoLH(Width, Height, 0.0f, 1.0f);
			//identity view matrix
			display.Transform.View = Matrix.Identity;

			// The unit HUD quad is scaled to the whole client area and shifted by half its size so
			// it covers the window exactly.
			Matrix m = Matrix.Scaling(Width,Height,1.0f);
			m.Multiply(Matrix.Translation(-Width/2,-Height/2,0));
			display.Transform.World = m;

			display.SetTexture(0, hudTex);
			display.TextureState[0].ColorOperation = TextureOperation.Modulate;
			display.TextureState[0].ColorArgument1 = TextureArgument.TextureColor;
			display.TextureState[0].ColorArgument2 = TextureArgument.Diffuse;
			display.RenderState.AlphaBlendEnable=true;
			display.RenderState.SourceBlend = Blend.SourceColor;
			display.RenderState.DestinationBlend = Blend.DestinationAlpha;
			display.RenderState.ZBufferEnable = false;
			display.RenderState.Lighting = false;

			display.SetStreamSource(0, vbHUD, 0);
			//draw the hud
			display.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);

			//Now the life and the points
			int C2H5OH=punker.C2H5OH;		//amount
			// The meter is clamped at 140 so a full bar never exceeds its frame.
			if(C2H5OH > 140) C2H5OH=140;	//limit it to 140 pix - freaking limit

			float v = (float)C2H5OH/140;	//normalize it to [0..1]

			// For example C2H5OH = 70 gives v = 0.5, and 0.5 × 712 × 712 / 800 = 316.84, truncated
			// to 316 pixels.
			int hudWidth=(int)(v * 712.0f * 712.0f/800.0f);	//how long is the thing

			m = Matrix.Scaling(hudWidth, 5 * Height/600, 1.0f);

			// The offsets are laid out for 800×600 and scaled to the current size. At 1024×768, x
			// = 80 and y = 23.
			int x = 63 * Width/800;
			int y = 18 * Height/600;
			m.Multiply(Matrix.Translation(-Width/2 + x, Height/2 - y, 0));
			display.Transform.World = m;

			//set texture for the spirit
			display.SetTexture(0, hudPointTex);
			display.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);

			//and now the livesframework

			//scale the scale - just one and share it for all of them
			const int liveSize=64;
			m = Matrix.Scaling(liveSize,liveSize,1.0f);
			display.SetTexture(0, hudLiveTex);

			for(int i=0; i <  punker.Lives; i++)
			{
				Matrix b = m;
				// Lives are drawn left to right, 64 pixels apart, starting 10 pixels in from the
				// bottom-left corner.
				b.Multiply(Matrix.Translation(-Width/2 + ((i * liveSize) + 10), -Height/2 +10,0));
				display.Transform.World = b;
				display.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
			}

			//now render the score
			HudFont.DrawText(null, "score: " + punker.Score, new Rectangle(10, 64 * Height/600, 100, 100), Microsoft.DirectX.Direct3D.DrawTextFormat.None,  Color.LightGreen);

			if(fps) 			
				HudFont.DrawText(null, "FPS: " + FPS() , new Rectangle(10, 64 * Height/600 + 20, 100, 100), Microsoft.DirectX.Direct3D.DrawTextFormat.None,  Color.LightGreen);

			string bottles="BTLS: " + map.PickableItemCount();
			HudFont.DrawText(null, bottles, new Rectangle(10, 64 * Height/600 + 40, 100, 100), Microsoft.DirectX.Direct3D.DrawTextFormat.None,  Color.LightGreen);
		}
		#endregion

		/// <summary>
		/// Do the rendering
		/// </summary>
		public void Render()
		{
			// If we've lost the device... we can't render
			if(display == null)
				return;

			// Clear the backbuffer and the zbuffer
			display.Clear(ClearFlags.Target | ClearFlags.ZBuffer,
				Color.Black, 1.0f, 0);

			// Begin the scene
			display.BeginScene();

			// The world matrix is reset because entity and HUD rendering leave their own
			// transforms behind.
			display.Transform.World = Matrix.Identity;		//double protection :(

			// resetup states
			// because the sprite can change states - as it uses that and not vertices as drawing medium
			display.RenderState.Lighting = true;						//enable the light
			display.RenderState.ZBufferEnable = true;						//instruct device about depth buffering

			//setup all counturables
			SetupLights();
			SetupMatrices();
			SetupTexture();

			RenderAll();

			// End the scene
			display.EndScene();
			display.Present();
		}

		/// <summary>
		/// Renders the game graphical elements.
		/// </summary>
		public void RenderAll()
		{
			map.Render(0,0,map.DataWidth-1, map.DataHeight-1);
			punker.Render();
			entityMgr.RenderMonsters();
			entityMgr.RenderBottles();
			entityMgr.RenderEndMark();

			RenderHUD();
		}

		/// <summary>
		/// Loads the map into memory
		/// </summary>
		/// <param name="map">"map-1.pmm"</param>
		public void LoadMap(string map)
		{
			this.map=new Map(display, texMgr, map);

			//composit component that handles the monsters and some bottles
			entityMgr = new EntityManager(this, punker, this.map, display);

			//give the punker a way to acces the game
			punker.Map = this.map;
		}

		public void ResetMap()
		{
			//clear the bottles that have been cleared by the punker
			entityMgr.Clear(map.MonsterCount());
		}

		/// <summary>
		/// Message to the game that the player has died.
		/// </summary>
		public void PlayerDeath()
		{
			if(god)
				return;

			punker.Killed();
			// Once running is false it stays false, so a death cannot restart a level that has
			// already ended.
			running = running && punker.Alive;

			ResetMap();
		}

		/// <summary>
		/// Message to the game that the player has arrived to the map marker.
		/// </summary>
		public void EndLevel()
		{
			running=false;
		}

		int __pauseStart=Environment.TickCount;
		/// <summary>
		/// Pause the game - sort of - just stops the concept of game time from
		/// evolving
		/// </summary>
		public void Pause()
		{
			__pauseStart = Environment.TickCount;
			paused=true;
		}
		/// <summary>
		/// Continues the game suspension by looping over all entities
		/// so they know how long time the process was suspended and
		/// therefore DO NOT jump some pixel lenghts
		/// </summary>
		public void UnPause()
		{
			if(!paused) return;

			// Time spent paused is added to pauseDelta, which Time subtracts, so moving entities
			// do not jump when the game resumes.
			float delta=(Environment.TickCount-__pauseStart) * 0.001f;
			pauseDelta += delta;
			paused=false;
		}

		/// <summary>
		/// Current score for the game
		/// </summary>
		public int Score()
		{ 
			return punker.Score;
		}

		/// <summary>
		/// Time of the game session - not affected by pausing.
		/// </summary>
		/// <returns>Current time in elapsed secons.</returns>
		public static float Time()
		{
			// The result is in seconds. All movement and camera timing is based on this value
			// rather than on wall-clock time.
			float ticks=Environment.TickCount * 0.001f;
			return ticks - pauseDelta;
		}

		/// <summary>
		/// Plays one level of the game.
		/// </summary>
		/// <param name="map">Name of the file with the mao.</param>
		/// <param name="playerModel">Name of the file wich content describes the player model.</param>
		/// <returns>Returns the reason for the map to be finished.</returns>
		public LevelEndType PlayLevel(string map, string playerModel)
		{
			running=true;

			//create the player
			//the loading is done on OnResetDevice event
			punker = new Player(this, display, playerModel);

			//Create the original playground
			LoadMap(map);

			//loop while window is active
			while(base.Created && running)
			{
				if(!paused)
				{
					//handle events - right now it is input but in future it will also handle control stuff
					if(!HandleEvents())
					{
						// Escape leaves the level at once, without the win or lose check.
						return LevelEndType.PlayerChicken;
					}

					//now we're ready to go ahead and render the world from our current point of view.
					Render();

					if(__fullscreen != fullscreen)
						SwitchFullscreen();
				}

				// DoEvents runs even while paused so the window keeps processing messages.
				Application.DoEvents();
			}
		
			//return the result of the game.
			if(punker.Alive)
				return LevelEndType.PlayerWin;

			return LevelEndType.PlayerLoose;
		}

		/// <summary>
		/// Enum represents the type of the level end.
		/// </summary>
		public enum LevelEndType
		{
			/// <summary>
			/// Player has cleared the level and wins!!!.
			/// </summary>
			PlayerWin=0,
			/// <summary>
			/// Player exhaustad his points, is out of lives or died.
			/// </summary>
			PlayerLoose,
			/// <summary>
			/// Player has pressed ESC more than one.
			/// </summary>
			PlayerChicken,
		};

		/// <summary>
		/// Plays all the levels of the game.
		/// </summary>
		/// <param name="levelSetDir">Name of the level.</param>
		/// <returns>Returns the scores collected.</returns>
		public int RunGame(string levelSetDir)
		{
			//enumerate all the maps (*.pmm - which is the orig map
			ArrayList maps=new ArrayList();
			// Levels are played in file-name order; GetFiles alone does not guarantee any order.
			foreach(string fileName in Directory.GetFiles(levelSetDir, "*.pmm"))
			{
				maps.Add(fileName);
			}
			maps.Sort();

			//go over them
			for(int i=0; i < maps.Count; i++)
			{
				//play the level - and get the result to check the way the level was finished.
				LevelEndType res=PlayLevel((string)maps[i], GetDataFilePath("models\\punk.x"));

				// The first level that is not won ends the run, and the score so far is returned.
				if(res != LevelEndType.PlayerWin)
					break;
			}

			//return the number of points
			return punker.Score;
		}

		/// <summary>
		/// General game loop - handles menu and game.
		/// </summary>
		public void Run()
		{
			//Init the game and continue only if everything is fine
			if(!Init())
			{
				MessageBox.Show("Initialization failed. See data/Log.txt for more informations.");
				return;
			}

			topscore=new TopScore(this, display, keyboard);

			//show the form and continue in the game
			Show();

			//	call all displaying & render of program stuff
			//	do the menu here
			string[] strs=new string[] {
						"New Game", "TOP score", "exxiit" 	};

			Menu menu=new Menu(this, display, keyboard);

			//just wait a little to release the escape key
			bool exit=false;
			while(!exit)
			{
				// The loop busy-waits 0.25 s so a key still held from the previous screen is not
				// read by the menu.
				float tm=Time();
				while(Time() < tm+0.25);
				switch(menu.Execute(strs, true))
				{	//exit game
					case -1:
						exit=true;
						break;
						//enter the game
					case 0:
						int score=RunGame(GetDataFilePath("maps"));

						// Only a score above the current lowest entry asks for a name and enters
						// the table.
						if(score > topscore.MinScore())
						{
							string name = topscore.ReadName();
							topscore.Put(name,score);
						}
						break;
					case 1:
						topscore.Show();
						break;
					case 2:
						exit=true;
						break;
					default:
						break;
				}
			}

			keyboard.Unacquire();

			//store the topscores
			topscore.Store();

			jukebox.Dispose();
			display.Dispose();
			keyboard.Dispose();
		}

		/// <summary>
		/// Log file of the game.
		/// </summary>
		public static StreamWriter LogFile;

		/// <summary>
		/// Program entry point
		/// </summary>
		public static void Main(string[] args)
		{
			// The log is opened first because Init and the catch below both write to it.
			LogFile=new StreamWriter(GetDataFilePath("Log.txt"));

			try
			{
				//process the command line
				bool ufps=false;
				string oneMap="";

				if(args.Length > 0)
				{
					for(int i=0; i < args.Length; i++)
					{
						switch(args[i])
						{
							case "-fps":
								ufps=true;
								break;
							case "-map":
								oneMap=args[i+1];
								break;
							default:
								break;
						}
					}
				}
			
				if(oneMap.Equals(""))
				{
					//continue & create normal game
					Game app = new Game(ufps);
					//and run it
					app.Run();
				}
				else
				{
					// "simplified" version for playing levels.

					LogFile.WriteLine("Playing level {0}",oneMap);
					Game game=new Game(ufps);
					if(!game.Init())
					{
						System.Windows.Forms.MessageBox.Show("Initialization failed");
						LogFile.Close();
						return;
					}

					game.topscore=new TopScore(game, game.display, game.keyboard);

					//show the form and continue in the game
					game.Show();		
					game.PlayLevel(oneMap, GetDataFilePath("models\\punk.x"));
				}
			}
			catch(Exception e)
			{
				LogFile.WriteLine("Exception: {0}", e.ToString());
				LogFile.WriteLine("Exception stack: {0}", e.StackTrace);
			}

			// This runs after the catch, so the log is closed and flushed even when an exception
			// was logged.
			LogFile.Close();
		}
	}
}
