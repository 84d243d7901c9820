using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;


namespace PunkMan.Game
{
	/// <summary>
	/// Управление сущностями:
	/// игрок;
	/// монстры;
	/// бутылки с алкоголем;
	/// жетон завершения уровня.
	/// </summary>
	public class EntityManager
	{
		/// <summary>
		/// Ссылка на родительское окно
		/// </summary>
		private Game owner = null;
		/// <summary>
		/// Ссылка на Direct3D устройство
		/// </summary>
		private Device dev = null;

		/// <summary>
		/// Игрок
		/// </summary>
		private Player player = null;

		/// <summary>
		/// Массив монстров
		/// </summary>
		private Monster[] monsters = null;

		/// <summary>
		/// Ссылка на текущую карту уровня
		/// </summary>
		private Map map = null;


		// Для визуализации монстра
		private Mesh monsterMesh;
		private Material[] monsterMaterial = null;
		private Texture[] monsterTexture = null;
		private string monsterFileName;

		// Для визуализации бутылочек с алкоголем
		private Mesh rumMesh;
		private Material[] rumMaterial = null;
		private Texture[] rumTexture = null;
		private string rumFileName;
		private Mesh absinthMesh;
		private Material[] absinthMaterial = null;
		private Texture[] absinthTexture = null;
		private string absinthFileName;

		// Для метки завершения уровня
		private Mesh incompleteMarkMesh;
		private Material[] incompleteMarkMaterial = null;
		private Texture[] incompleteMarkTexture = null;
		private string incompleteMarkFileName;
		private Mesh completeMarkMesh;
		private Material[] completeMarkMaterial = null;
		private Texture[] completeMarkTexture = null;
		private string completeMarkFileName;
		private Vector3 endMarkPosition;

		/// <summary>
		/// Доступ к карте
		/// </summary>
		public Map Map
		{
			get { return map; }
		}
		/// <summary>
		/// Доступ к сущности "Игрок"
		/// </summary>
		public Player Player
		{
			get { return player; }
		}
		/// <summary>
		/// Массив монстров
		/// </summary>
		public Monster[] Monsters
		{
			get { return monsters; }
		}

		/// <summary>
		/// Создаем 3D модель монстра
		/// </summary>
		/// <param name="filename"></param>
		private void CreateMonster( string filename )
		{
			monsterFileName = filename;
			// Для модели монстра следим за сбросом устройства
			dev.DeviceReset += new EventHandler(OnResetDeviceMonster );
			// в ручную вызываем обработчик, для начального создания модели
			OnResetDeviceMonster( dev, null );
		}
		/// <summary>
		/// Общая для всех 3D моделей функция загрузки
		/// </summary>
		/// <param name="fileName">Путь к файлу модели</param>
		/// <param name="mesh">3D сетка (Mesh)</param>
		/// <param name="mat">Материалы сетки</param>
		/// <param name="tex">Текстуры сетки</param>
		private void LoadModel( string fileName,
			out Mesh mesh, out Material[] mat, out Texture[] tex )
		{
			// Вычисляем каталог, где лежит файл, для загрузки текстур
			int fnLength = fileName.Substring(fileName.LastIndexOf('\\')+1).Length;
			// path keeps the trailing backslash, e.g. "data\models\rum.x" gives "data\models\", so
			// texture names from the .x file are resolved next to the model.
			string path = fileName.Substring( 0, fileName.Length - fnLength );

			// Создаем моделт
			ExtendedMaterial[] extendedMaterials;
			mesh = Mesh.FromFile( fileName, MeshFlags.SystemMemory,
				dev, out extendedMaterials);
			// Materials and textures are indexed by subset number; a null texture marks a subset
			// with no texture file.
			tex = new Texture[extendedMaterials.Length];
			mat = new Material[extendedMaterials.Length];
			for( int i=0; i<extendedMaterials.Length; ++i )
			{
				mat[i] = extendedMaterials[i].Material3D;
				// Загружаем текстуру
				if( extendedMaterials[i].TextureFilename != null )
					tex[i] = TextureLoader.FromFile( dev, path + extendedMaterials[i].TextureFilename );
				else
					tex[i] = null;
			}
		}
		/// <summary>
		/// Загрузка 3D модели монстра
		/// </summary>
		private void OnResetDeviceMonster( object sender, EventArgs args )
		{
			LoadModel( monsterFileName,
				out monsterMesh, out monsterMaterial, out monsterTexture );
		}

		/// <summary>
		/// Создаем модели бутылок с алкоголем
		/// </summary>
		/// <param name="rum"></param>
		/// <param name="absinth"></param>
		private void CreateBottles( string rum, string absinth )
		{
			rumFileName = rum;
			absinthFileName = absinth;
			// Для модели бугылок с алкоголем отслеживаем сброс устройства
			dev.DeviceReset += new EventHandler(OnResetDeviceBottles );
			// в ручную вызываем обработчик, для начального создания модели
			OnResetDeviceBottles( dev, null );
		}
		/// <summary>
		/// Загрузка 3D моделей бутылок с алкоголем
		/// </summary>
		private void OnResetDeviceBottles( object sender, EventArgs args )
		{
			LoadModel( rumFileName,
				out rumMesh, out rumMaterial, out rumTexture );
			LoadModel( absinthFileName,
				out absinthMesh, out absinthMaterial, out absinthTexture );
		}

		/// <summary>
		/// Создание маркера - завершения уровня
		/// </summary>
		private void CreateEndMark( string incompleteFileName, string completeFileName )
		{
			incompleteMarkFileName = incompleteFileName;
			completeMarkFileName = completeFileName;
			// Начальная загрузка модели
			dev.DeviceReset += new EventHandler(OnResetDeviceEndMark );
			OnResetDeviceEndMark( dev, null );
		}
		/// <summary>
		/// Загрузка 3D модели маркера - завершения уровня
		/// </summary>
		private void OnResetDeviceEndMark( object sender, EventArgs args )
		{
			// Создаем модельки
			LoadModel( incompleteMarkFileName,
				out incompleteMarkMesh, out incompleteMarkMaterial, out incompleteMarkTexture );
			LoadModel( completeMarkFileName,
				out completeMarkMesh, out completeMarkMaterial, out completeMarkTexture );
		}

		/// <summary>
		/// Обработка события атаки монстра
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		private void OnAttack( object sender, int x, int y )
		{
			Game.LogFile.WriteLine( "Attack" );
			// Убиваем монстра или умираем сами
			if( player.Delirium )
			{
				((Monster)sender).Killed = true;
				Game.LogFile.WriteLine( "Monster killed" );
				owner.SFXPlay( SoundFX.SFX.Killing );
				player.PlayerKillMonster();
			}
			else
			{
				owner.SFXPlay( SoundFX.SFX.Killed );
				owner.PlayerDeath();
			}
		}


		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="dev">Direct3D устройство</param>
		/// <param name="player">Игрок</param>
		/// <param name="map">Карта</param>
		public EntityManager( Game owner, Player player, Map map, Device dev )
		{
			this.owner = owner;
			this.dev = dev;
			// Models must be loaded before Clear, because Clear hands the already loaded monster
			// mesh to every Monster it creates.
			CreateMonster( Game.GetDataFilePath( @"models\benga.x" ) );
			CreateBottles(
				Game.GetDataFilePath( @"models\rum.x" ),
				Game.GetDataFilePath( @"models\absinth.x" ) );
			CreateEndMark(
				Game.GetDataFilePath( @"models\incompleteMark.x" ),
				Game.GetDataFilePath( @"models\completeMark.x" ) );
			Clear( player, map );
		}

		/// <summary>
		/// Очистка памяти и загрузка нового игрока, карты и монстров
		/// </summary>
		/// <param name="player">Игрок</param>
		/// <param name="map">Карта</param>
		public void Clear( Player player, Map map )
		{
			Clear( player );
			Clear( map );
			// Order matters: the map must be set before monsters are placed, and the player before
			// its position is reset.
			Clear( map.MonsterCount() );
		}
		/// <summary>
		/// Очистка памяти от игрока и загрузка нового игрока
		/// </summary>
		/// <param name="player">Игрок</param>
		public void Clear( Player player )
		{
			this.player = player;
		}
		/// <summary>
		/// Очистка памяти и загрузка нового множества монстров
		/// </summary>
		/// <param name="monsterCount">Количество монстров</param>
		public void Clear( uint monsterCount )
		{
			// Устанавливаем игрока
			player.Position = Map.Convert( map.FindStartPoint() );
			// остановить
			player.Moving = false;

			// Инициализируем монстров
			monsters = new Monster[monsterCount];
			for( uint i=0; i<monsterCount; ++i )
				monsters[i] = null;
			int idx = 0;
			// Monsters are numbered column by column, x outer and y inner, matching MonsterCount's
			// scan order.
			for( int x=0; x<map.DataWidth; ++x )
				for( int y=0; y<map.DataHeight; ++y )
					if( map.Data[x, y].Entity == MapCell.EntityType.Monster )
					{
						// Создаем монстра
						monsters[idx] = new Monster( dev, map,
							monsterMesh, monsterMaterial,monsterTexture, player );
						monsters[idx].MapPosition = new System.Drawing.Point( x, y );
						// Устанавливаем событие атаки
						monsters[idx].OnAttack += new Game.GameEventHandler( OnAttack );
						idx++;
					}
		}
		/// <summary>
		/// Очистка памяти и загрузка новой карты
		/// </summary>
		/// <param name="map">Карта</param>
		public void Clear( Map map )
		{
			this.map = map;
			// Устанавливаем метку конца уровня
			endMarkPosition = Map.Convert( map.FindEndPoint() );
		}

		/// <summary>
		/// Может ли игрок перейти в указанные координаты
		/// </summary>
		/// <param name="x">Х координата</param>
		/// <param name="y">Y координата</param>
		/// <returns>true в случае удачи, иначе false</returns>
		public bool CanPlayerMove( int x, int y )
		{
			// The indexer returns null outside the map, which is checked first so Data[x, y] is
			// never read out of range.
			if( (map[new System.Drawing.Point( x, y)] == null) ||
				(!map.Data[x, y].Walkable) )
				return false;
			return true;
		}
		
		/// <summary>
		/// Визуализация монстров
		/// </summary>
		public void RenderMonsters()
		{
			foreach( Monster m in monsters )
				if( m != null )
					m.Render();
		}
		/// <summary>
		/// Визуализация бутылочек с алкоголем
		/// </summary>
		public void RenderBottles()
		{
			Matrix oldTransform = dev.Transform.World;
			// Вращение зависит от времени
			Matrix rotate = Matrix.RotationY( Game.Time() );
			for( int x=0; x<map.DataWidth; x++ )
				for( int y=0; y<map.DataHeight; y++ )
				{
					Mesh mesh = null;
					Material[] mat = null;
					Texture[] tex = null;
					// Бутылочка с алкоголем?
					bool needVisualize = false;
					if( map.Data[x, y].Entity == MapCell.EntityType.Absinth )
					{
						mesh = absinthMesh;
						mat = absinthMaterial;
						tex = absinthTexture;
						needVisualize = true;
					}
					else
					if( map.Data[x, y].Entity == MapCell.EntityType.Rum )
					{
						mesh = rumMesh;
						mat = rumMaterial;
						tex = rumTexture;
						needVisualize = true;
					}
					if( needVisualize )
					{
						Vector3 position = Map.Convert( new System.Drawing.Point( x, y ) );

						// Rotate first, then translate, so each bottle spins about its own origin
						// at the cell centre.
						dev.Transform.World = Matrix.Multiply(
							rotate, Matrix.Translation( position ) );
						for( int i=0; i<mat.Length; ++i )
						{
							dev.SetTexture( 0, tex[i] );
							mesh.DrawSubset( i );
						}
					}
				}
			dev.Transform.World = oldTransform;
		}

		/// <summary>
		/// Визуализация метки - завершение уровня
		/// </summary>
		public void RenderEndMark()
		{
			Matrix oldTransform = dev.Transform.World;
			dev.Transform.World = Matrix.Translation( endMarkPosition );

			// While any pickable item remains the incomplete mark is shown; once all are
			// collected the complete one is.
			bool mapHasItem = map.HasItem();
			Mesh mesh = mapHasItem ? incompleteMarkMesh : completeMarkMesh;
			Material[] mat = mapHasItem ? incompleteMarkMaterial : completeMarkMaterial;
			Texture[] tex = mapHasItem ? incompleteMarkTexture : completeMarkTexture;
			for( int i=0; i<mat.Length; ++i )
			{
				// A subset without a texture keeps whatever texture stage 0 had from the previous
				// draw.
				if( tex[i] != null )
					dev.SetTexture( 0, tex[i] );
				mesh.DrawSubset( i );
			}
			dev.Transform.World = oldTransform;
		}
	}
}
