using System;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using Device = Microsoft.DirectX.Direct3D.Device;


namespace PunkMan.Game
{
	/// <summary>
	/// Базовый класс для всех меню
	/// </summary>
	public class Menu
	{
		/// <summary>
		/// Шрифт для вывода текста
		/// </summary>
		private Microsoft.DirectX.Direct3D.Font font;
		/// <summary>
		/// Экземпляр Direct3D устройства
		/// </summary>
		private Device dev;
		/// <summary>
		/// DirectInput устройство ввода - клавиатура
		/// </summary>
		private Microsoft.DirectX.DirectInput.Device devInp;
		/// <summary>
		/// Строки с текстом пунктов меню
		/// </summary>
		private string[] items;
		/// <summary>
		/// Номер активного (выбранного) пункта меню.
		/// </summary>
		/// <remarks>Пункт меню начинается с 0. Это нумерация отдельно взятого меню, а не главного
		/// меню текущей сцены.</remarks>
		private int active;
		/// <summary>
		/// Ссылка на родительское окно
		/// </summary>
		private Game owner = null;
		
		//Для фона
		private VertexBuffer vb;
		private Texture tex;

		private bool end = false;
		private bool esc = false;


		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="owner">Окно приложения</param>
		/// <param name="dev">Direct3D устройство</param>
		/// <param name="devi">DirectInput устройство для клавиатуры</param>
		public Menu( Game owner, Device dev, Microsoft.DirectX.DirectInput.Device devi )
		{
			this.owner = owner;
			this.devInp = devi;
			this.dev = dev;

			// The font is built at 32 pt and not scaled with the window, while the first item's
			// top edge scales with height: 84 * 600 / 600 = 84 pixels at 600, 112 at 800.
			font = new Microsoft.DirectX.Direct3D.Font( dev, new System.Drawing.Font("Arial", 32) );

			// Буфер вершин для фона
			vb = new VertexBuffer(typeof(CustomVertex.PositionNormalTextured),
				4, dev, Usage.WriteOnly, CustomVertex.PositionNormalTextured.Format , Pool.Default );
			// Pool.Default buffers lose their contents when the device is reset, so the background
			// quad is refilled on every Created event as well as once here.
			vb.Created += new EventHandler(OnCreateVB );
			OnCreateVB( vb, null );

			// Текстура фона
			tex = TextureLoader.FromFile( dev, Game.GetDataFilePath( "artwork\\menu.jpg" ) );
		}

		/// <summary>
		/// Загружаем в вершинный буфер данные для фона
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void OnCreateVB( object sender, EventArgs args )
		{
			VertexBuffer vb = (VertexBuffer)sender;
			// Four vertices in strip order: two triangles covering the unit square at z = 1, with
			// Tv flipped so the top of the image maps to y = 1.
			CustomVertex.PositionNormalTextured[] v =
				(CustomVertex.PositionNormalTextured[])vb.Lock(0, LockFlags.None );
			// Лицевая сторона
			v[0].Position = new Vector3( 0, 0, 1 );
			v[0].Tu = 0;
			v[0].Tv = 1;
			v[1].Position = new Vector3( 1, 0, 1 );
			v[1].Tu = 1;
			v[1].Tv = 1;
			v[2].Position = new Vector3( 0, 1, 1 );
			v[2].Tu = 0;
			v[2].Tv = 0;
			v[3].Position = new Vector3( 1, 1, 1 );
			v[3].Tu = 1;
			v[3].Tv = 0;
			for( int i=0; i<4; ++i )
				v[i].Normal = new Vector3( 0, 0, -1 );

			vb.Unlock();
		}

		/// <summary>
		/// Визуализация меню
		/// </summary>
		private void Render()
		{
			if( dev == null )
				return;
			if( items == null )
				return;

			dev.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.Black, 1.0f, 0 );

			dev.BeginScene();

			dev.Transform.World = Matrix.Identity;

			dev.RenderState.Lighting = false;
			dev.RenderState.ZBufferEnable = false;

			dev.Transform.World = Matrix.Identity;
			dev.Transform.View = Matrix.Identity;
			// The unit background quad is scaled to the window and shifted by half its size, as the
			// HUD is; menu text is drawn in screen pixels by the font and does not use this
			// transform.
			dev.Transform.Projection = Matrix.OrthoLH( owner.Width, owner.Height, 0, 1 );
			Matrix m = Matrix.Scaling( owner.Width, owner.Height, 1.0f );
			m.Multiply( Matrix.Translation( -owner.Width/2, -owner.Height/2, 0 ) );
			dev.Transform.World = m;
			dev.SetTexture( 0, tex );
			dev.SetStreamSource( 0, vb, 0 );
			dev.VertexFormat = CustomVertex.PositionNormalTextured.Format;
			dev.DrawPrimitives( PrimitiveType.TriangleStrip, 0, 2 );

			for( int i=0; i<items.Length; ++i)
				font.DrawText( null, items[i],
					new System.Drawing.Rectangle( 10, 84 * owner.Height / 600 + i*80, 800, 100 ),
					DrawTextFormat.None, i == active ? Color.Red : Color.LightGreen );

			dev.EndScene();
			dev.Present();
		}

		/// <summary>
		/// Создание пунктов меню
		/// </summary>
		/// <param name="items">Массив с текстом пунктов</param>
		/// <param name="canEsc">Разрешить для данного меню или нет прерывания клавишей Esc</param>
		/// <returns>Код нажатой клавиши</returns>
		public int Execute( string[] items, bool canEsc )
		{
			end = false;
			esc = false;
			if( items == null )
				return -1;

			this.items = items;
			// This loop blocks the caller and busy-waits, so nothing else in the game runs until
			// Return, or Esc when allowed, is pressed.
			while( !end )
			{
				// Ждем 0.075 секунды
				float sec = Game.Time();
				// The 75 ms wait is the only key repeat control: a held arrow key moves the
				// selection about 13 items a second.
				while( Game.Time() < sec + 0.075d ){}

				HandleEvents( canEsc );
				Render();
			}
			// active is kept between calls, so the next Execute starts on the item last chosen,
			// wrapped into range by the next key press.
			if( esc && canEsc )
				return -1;
			return active;
		}

		/// <summary>
		/// Обработка событий
		/// </summary>
		private void HandleEvents( bool canEsc )
		{
			KeyboardState s = devInp.GetCurrentKeyboardState();
			// Keys are checked in priority order and only one acts per tick; Escape is ignored
			// when canEsc is false.
			if( s[ Key.Up ] )
				active--;
			else
			if( s[ Key.Down ] )
				active++;
			else
			if( s[ Key.Return ] )
				end = true;
			else
			if( s[ Key.Escape ] )
				if( canEsc )
				{
					end = true;
					esc = true;
				}

			// Selection wraps around: Up on the first item goes to the last, Down on the last goes
			// to the first.
			if( active < 0 )
				active = items.Length - 1;
			if( active >= items.Length )
				active = 0;
		}

	}
}
