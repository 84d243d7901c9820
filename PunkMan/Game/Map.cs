using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;


namespace PunkMan.Game
{
	/// <summary>
	/// Трехмерная карта уровня.
	/// Содержит список ячеек и дополнительные библиотечные функции для взаимодействия с картой.
	/// </summary>
	public class Map
	{
		/// <summary>
		/// Сторона объемного куба
		/// </summary>
		private enum BoxSide
		{
			/// <summary>
			/// The values are offsets into the vertex buffer: face n uses vertices n*4 to n*4+3.
			/// </summary>
			Bottom=0, Front=1, Right=2, Back=3, Left=4, Top=5
		};
		/// <summary>
		/// Вершины, нормали, сетка объемного куба
		/// </summary>
		private VertexBuffer vertexBuffer;
		/// <summary>
		/// Direct3D устройство
		/// </summary>
		private Device dev;
		/// <summary>
		/// Игровые ячейки карты
		/// </summary>
		private MapCell[,] data;
		/// <summary>
		/// Ширина игрового уровня
		/// </summary>
		private int dataWidth;
		/// <summary>
		/// Высота игрового уровня
		/// </summary>
		private int dataHeight;
		/// <summary>
		/// Менеджер коллекции текстур
		/// </summary>
		private TextureManager texMgr;

		/// <summary>
		/// Ячейки игрового уровня
		/// </summary>
		public MapCell[,] Data
		{
			get { return data; }
			set { data=value; }
		}
		/// <summary>
		/// Ширина карты в ячейках
		/// </summary>
		public int DataWidth
		{
			get { return dataWidth; }
		}
		/// <summary>
		/// Высота карты в ячейках
		/// </summary>
		public int DataHeight
		{
			get { return dataHeight; }
		}

		/// <summary>
		/// Конструктор для игры
		/// </summary>
		/// <param name="dev">Direct3D устройство</param>
		/// <param name="mgr">Менеджер текстур</param>
		/// <param name="levelPath">Полный путь к файлу уровня</param>
		public Map( Device dev, TextureManager mgr, String levelPath )
		{
			texMgr = mgr;
			this.dev = dev;
			// Six faces of four vertices each, refilled on Created because Pool.Default contents
			// are lost on reset.
			vertexBuffer = new VertexBuffer( typeof(CustomVertex.PositionNormalTextured),
				4*6, dev, Usage.WriteOnly,
				CustomVertex.PositionNormalTextured.Format, Pool.Default );
			vertexBuffer.Created += new EventHandler(OnCreateBuffer);
			OnCreateBuffer( vertexBuffer, null );

			Load( levelPath );
		}
		/// <summary>
		/// Конструктор для редактора
		/// </summary>
		/// <param name="width">Ширина карты</param>
		/// <param name="height">Высота карты</param>
		public Map( int width, int height )
		{
			// Editor maps have no device or texture manager, so only the data and GDI+ methods may
			// be used on them.
			dev = null;
			dataWidth = width;
			dataHeight = height;
			data = new MapCell[ width, height ];
			for( int x=0; x<width; ++x )
				for( int y=0; y<height; ++y )
					data[x,y] = new MapCell( false, 0 );
			data[0,0].Entity = MapCell.EntityType.Start;
			// A 1 x 1 map gets End written over Start on the same cell.
			data[dataWidth-1,dataHeight-1].Entity = MapCell.EntityType.End;
		}

		/// <summary>
		/// Загрузка карты из файла
		/// </summary>
		/// <param name="fileName">Имя файла</param>
		public void Load( string fileName )
		{
			// File layout: width and height as Int32, then per cell column by column (x outer) a
			// Boolean walkable flag, an Int32 texture index and an Int32 entity code, matching
			// Save.
			// Opened for reading only, and closed on a failed read too.
			using( BinaryReader reader = new BinaryReader(
				new FileStream( fileName, FileMode.Open, FileAccess.Read ) ) )
			{
				dataWidth = reader.ReadInt32();
				dataHeight = reader.ReadInt32();
				data = new MapCell[dataWidth, dataHeight];
				for( int x=0; x<dataWidth; ++x )
					for( int y=0; y<dataHeight; y++ )
					{
						data[x,y] = new MapCell();
						data[x,y].Walkable = reader.ReadBoolean();
						data[x,y].Index = reader.ReadInt32();
						data[x,y].Entity = (MapCell.EntityType)(reader.ReadInt32());
					}
			}
		}
		/// <summary>
		/// Сохранение карты в файл
		/// </summary>
		/// <param name="fileName">Имя файла</param>
		public void Save( string fileName )
		{
			// Closed on a failed write too.
			using( BinaryWriter writer = new BinaryWriter(
				new FileStream( fileName, FileMode.Create ) ) )
			{
				writer.Write( dataWidth );
				writer.Write( dataHeight );
				for( int x=0; x<dataWidth; ++x )
					for( int y=0; y<dataHeight; y++ )
					{
						writer.Write( data[x,y].Walkable );
						writer.Write( data[x,y].Index );
						writer.Write( (int)(data[x,y].Entity) );
					}
			}
		}

		/// <summary>
		/// Поиск исходной точки
		/// </summary>
		/// <returns>Объект Point () с координатами начальной точки</returns>
		public Point FindStartPoint()
		{
			for( int x=0; x<dataWidth; ++x )
				for( int y=0; y<dataHeight; ++y )
					if( data[x,y].Entity == MapCell.EntityType.Start )
						return new Point( x, y );
			return Point.Empty; // ничего, не найдена
		}
		/// <summary>
		/// Поиск конечной точки
		/// </summary>
		/// <returns>Объект Point () с координатами конечной точки</returns>
		public Point FindEndPoint()
		{
			for( int x=0; x<dataWidth; ++x )
				for( int y=0; y<dataHeight; ++y )
					if( data[x,y].Entity == MapCell.EntityType.End )
						return new Point( x, y );
			return Point.Empty; // ничего, не найдена
		}

		/// <summary>
		/// Заполнение буфера ячейки, координаты вершин и их нормали.
		/// </summary>
		/// <param name="sender">VertexBuffer</param>
		/// <param name="args"></param>
		private void OnCreateBuffer( object sender, EventArgs args )
		{
			VertexBuffer vb = (VertexBuffer)sender;
			CustomVertex.PositionNormalTextured[] v =
				(CustomVertex.PositionNormalTextured[])vb.Lock(0, LockFlags.None );
			
			Vector3[] corners = new Vector3[ 8 ];
			// Координаты угловых вершин
			corners[0] = new Vector3( -1, -1, -1 );
			corners[1] = new Vector3(  1, -1, -1 );
			corners[2] = new Vector3(  1, -1,  1 );
			corners[3] = new Vector3( -1, -1,  1 );
			corners[4] = new Vector3( -1,  1, -1 );
			corners[5] = new Vector3(  1,  1, -1 );
			corners[6] = new Vector3(  1,  1,  1 );
			corners[7] = new Vector3( -1,  1,  1 );
			// Нормали к граням объемной фигуры
			Vector3[] normals = new Vector3[6];
			// The bottom face uses an upward normal like the top, since it is seen from above as
			// floor.
			normals[0] = new Vector3( 0, 1, 0 );
			normals[1] = new Vector3( 0, 0, -1 );
			normals[2] = new Vector3( 1, 0, 0 );
			normals[3] = new Vector3( 0, 0, 1 );
			normals[4] = new Vector3( -1, 0, 0 );
			// The top face winding matches the bottom so both draw the same way as a strip.
			normals[5] = new Vector3( 0, 1, 0 );
			// Координаты угловых текстурных координат
			Vector2[] textures = new Vector2[4];
			textures[0] = new Vector2( 0, 0 );
			textures[1] = new Vector2( 0, 1 );
			textures[2] = new Vector2( 1, 0 );
			textures[3] = new Vector2( 1, 1 );
			// Загружаем вершину в буфер
			int[] boxCorners = new int[] {
				0, 1, 3, 2, // нижняя грань
				0, 1, 4, 5, // грань перед нами
				1, 2, 5, 6, // грань справа
				2, 3, 6, 7, // грань сзади
				0, 3, 4, 7, // грань слева
				4, 5, 7, 6  // грань наверху
			};									
			// Texture corners go 0,0 / 0,1 / 1,0 / 1,1 in strip order, where the first and the last
			// vertex are opposite corners, giving each face the whole texture.
			for( int i=0; i<6; ++i )
				for( int j=0; j<4; ++j )
				{
					v[i*4 + j].Position = corners[boxCorners[i*4+j]];
					v[i*4 + j].Tu = textures[j].X;
					v[i*4 + j].Tv = textures[j].Y;
					v[i*4 + j].Normal = normals[i];
				}
			vb.Unlock();
		}

		/// <summary>
		/// Визуализация части карты
		/// </summary>
		/// <param name="partNo">Номер грани куба</param>
		public void Render( int partNo )
		{
			if( partNo > 5 || partNo < 0 )
				return;
			dev.SetStreamSource( 0, vertexBuffer, 0 );
			dev.VertexFormat = CustomVertex.PositionNormalTextured.Format;
			// Two triangles from four strip vertices starting at partNo*4.
			dev.DrawPrimitives( PrimitiveType.TriangleStrip ,partNo*4, 2 );
		}
		/// <summary>
		/// Визуализация части карты с использованием системы координат карты.
		/// </summary>
		/// <param name="partNo">Номер грани куба</param>
		/// <param name="x">Х координата</param>
		/// <param name="y">Y координата</param>
		public void RenderCell( int partNo, int x, int y )
		{
			Matrix oldWorld = dev.Transform.World;
			// Cells are 2 units apart, matching the cube spanning -1..1, so cell 3,1 is drawn at x
			// = 6, z = 2.
			dev.Transform.World = Matrix.Translation(
				new Vector3( x*2, 0, y*2 ) ) * oldWorld;
			Render( partNo );
			dev.Transform.World = oldWorld;
		}
		/// <summary>
		/// Визуализация карты с использованием системы координат карты.
		/// </summary>
		/// <param name="x1">Х координата начала</param>
		/// <param name="y1">Y координата начала</param>
		/// <param name="x2">Х координата конца</param>
		/// <param name="y2">Y координата конца</param>
		public void Render( int x1, int y1, int x2, int y2 )
		{
			// Bounds are inclusive and not checked; callers must keep x1..x2 and y1..y2 inside the
			// map.
			for( int y=y1; y <= y2; ++y )
				for( int x=x1; x<= x2; ++x )
				{
					texMgr.Activate( data[x,y].Index );
					// Walkable cells draw only a floor; walls draw a top plus only the sides
					// facing a walkable cell or the map edge, so hidden faces between walls are
					// skipped.
					if( data[x,y].Walkable )
						RenderCell( (int)(BoxSide.Bottom), x, y );
					else
					{
						RenderCell( (int)(BoxSide.Top), x, y );
						if( x <= 0 )
							RenderCell( (int)(BoxSide.Left), x, y );
						else
						if( data[x-1,y].Walkable )
							RenderCell( (int)(BoxSide.Left), x, y );
						if( y <= 0 )
							RenderCell( (int)(BoxSide.Front), x, y );
						else
						if( data[x,y-1].Walkable )
							RenderCell( (int)(BoxSide.Front), x, y );
						if( x >= dataWidth-1 )
							RenderCell( (int)(BoxSide.Right), x, y );
						else
						if( data[x+1,y].Walkable )
							RenderCell( (int)(BoxSide.Right), x, y );
						if( y >= dataHeight-1 )
							RenderCell( (int)(BoxSide.Back), x, y );
						else
						if( data[x,y+1].Walkable )
							RenderCell( (int)(BoxSide.Back), x, y );
					}
				}
		}

		/// <summary>
		/// Отрисовка ячейки во внеэкранный контекст используя GDI+.
		/// 
		/// Для редактора карты
		/// </summary>
		/// <param name="g">Графический контекст GDI+</param>
		/// <param name="imgs">Список иконок</param>
		/// <param name="gridWidth">Ширина ячейки сетки</param>
		/// <param name="gridHeight">Высота ячейки сетки</param>
		public void RenderToGraphics( Graphics g, ImageList imgs,
			int gridWidth, int gridHeight )
		{
			// Cell icons and grid lines are drawn to g.
			Bitmap b = new Bitmap(gridWidth * dataWidth, gridHeight * dataHeight);
			// Сначала рисуем иконки текстур ячеек
			for( int i=0; i<dataWidth; ++i )
				for( int j=0; j<dataHeight; ++j )
					g.DrawImageUnscaled( imgs.Images[data[i,j].Index],
						i * gridWidth, j * gridHeight );
			// Теперь рисуем сетку:
			int w = gridWidth * dataWidth;
			int h = gridHeight * dataHeight;
			// Вертикальные линии
			for( int x=0; x<dataWidth; ++x )
			{
				// Lines are drawn at the left and top edge of each cell only, so no line closes
				// the right and bottom borders.
				g.DrawLine( Pens.Black,
					x*gridWidth, 0, x*gridWidth, h);
			}
			// Горизонтальные линии
			for( int y=0; y<dataHeight; ++y )
			{
				g.DrawLine( Pens.Black,
					0, y*gridHeight, w, y*gridHeight );
			}
		}
		/// <summary>
		/// Редактирование карты - параметр (размер меняется главным окном редактора)
		/// </summary>
		/// <param name="cells">Массив ячеек</param>
		/// <param name="width">Ширина</param>
		/// <param name="height">Высота</param>
		public void SetCells( MapCell[,] cells, int width, int height )
		{
			dataWidth = width;
			dataHeight = height;
			// The array is new but the cells are shared with the caller's array, so editing one
			// cell changes both.
			data = new MapCell[width, height];
			for( int y=0; y<height; ++y )
				for( int x=0; x<width; ++x )
					data[x, y] = cells[x,y];
		}


		/// <summary>
		/// Конвертация 3D точки в точку движка
		/// </summary>
		/// <param name="v">3D точка</param>
		/// <returns>Точка игровой карты</returns>
		public static Point Convert( Vector3 v )
		{
			// Cell n spans n*2-1 to n*2+1, as its cube does, so x from -1 to 0.9 gives cell 0 and
			// 1.0 to 2.9 gives 1.
			int x = (int)Math.Floor( (v.X + 1) / 2 );
			int y = (int)Math.Floor( (v.Z + 1) / 2 );
			return new Point( x, y );
		}
		/// <summary>
		/// Конвертация точки движка в 3D точку
		/// </summary>
		/// <param name="p">Точка движка</param>
		/// <returns>3D точка</returns>
		public static Vector3 Convert( Point p )
		{
			// Inverse of the other Convert for whole cells: cell 2,3 becomes 4, 0, 6.
			return new Vector3( p.X * 2, 0, p.Y * 2 );
		}

		/// <summary>
		/// Доступ по индексу (аналоги +, - опущены)
		/// </summary>
		public MapCell this[Point p]
		{
			get
			{
				// Outside the map the getter returns null and the setter ignores the value, so
				// neither throws.
				if( (p.X < 0) || (p.X >= dataWidth) || ( p.Y < 0) || (p.Y >= dataHeight ) )
					return null;
				return data[p.X, p.Y];
			}
			set
			{
				if( (p.X >= 0) && (p.X < dataWidth) && (p.Y >= 0) && (p.Y < dataHeight ) )
					data[p.X, p.Y] = value;
			}
		}

		/// <summary>
		/// Количество предметов игрового уровня
		/// </summary>
		/// <returns>Количество</returns>
		public int PickableItemCount()
		{
			int count = 0;
			for( int x=0; x<dataWidth; ++x )
				for( int y=0; y<dataHeight; ++y )
					if( (data[x,y].Entity == MapCell.EntityType.Absinth)||
						(data[x,y].Entity == MapCell.EntityType.Rum) )
						if( data[x,y].Walkable )
							++count;
			return count;
		}
		/// <summary>
		/// Проверка на наличие предметов уровня
		/// </summary>
		/// <returns></returns>
		public bool HasItem()
		{
			return PickableItemCount()>0;
		}
		
		/// <summary>
		/// Количество монстров на карте
		/// </summary>
		/// <returns></returns>
		public uint MonsterCount()
		{
			uint count = 0;
			for( int x=0; x<dataWidth; ++x )
				for( int y=0; y<dataHeight; ++y )
					if( data[x,y].Entity == MapCell.EntityType.Monster )
						++count;
			return count;
		}
	}
}
