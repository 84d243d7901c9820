using System;

namespace PunkMan.Game
{
	/// <summary>
	/// Ячейка игровой карты
	/// </summary>
	public class MapCell
	{
		/// <summary>
		/// Проходимая ячейка или нет
		/// </summary>
		private bool walkable;
		/// <summary>
		/// Номер материала и текстуры (индекс коллекции текстур)
		/// </summary>
		private int index;
		/// <summary>
		/// 3D сущность данной ячейки
		/// </summary>
		private EntityType entity;



		/// <summary>
		/// Типы 3D сущностей
		/// </summary>
		public enum EntityType
		{
			/// <summary>
			/// These numbers are written to level files as Int32, so changing them breaks existing
			/// levels.
			/// </summary>
			Start = 0, //!<  Старт
			End = 1, //!< Финиш
			Monster = 2, //!< Монстры
			Rum = 3, //!< Ром
			Absinth = 4, //!< Абсент
			/// <summary>
			/// Int32.MaxValue keeps the empty value clear of the real entity codes.
			/// </summary>
			None = 0x7fffffff //!< Пустая сущность
		} ;

		/// <summary>
		/// Проходимая ячейка или нет
		/// </summary>
		public bool Walkable
		{
			set { walkable = value; }
			get { return walkable; }
		}
		/// <summary>
		/// Номер материала и текстуры (индекс коллекции текстур)
		/// </summary>
		public int Index
		{
			set { index = value; }
			get { return index; }
		}
		/// <summary>
		/// 3D сущность данной ячейки
		/// </summary>
		public EntityType Entity
		{
			set { entity = value; }
			get { return entity; }
		}
		

		/// <summary>
		/// Конструктор по умолчанию
		/// </summary>
		public MapCell()
		{
			index = 0;
			walkable = false;
			entity = EntityType.None;
		}
		/// <summary>
		/// Конструктор с заданием проходимости ячейки
		/// </summary>
		/// <param name="walkable">Проходимая ячейка или нет</param>
		public MapCell( bool walkable )
		{
			this.walkable = walkable;
			index = 0;
			entity = EntityType.None;
		}
		/// <summary>
		/// Конструктор с заданием проходимости и номера текстуры
		/// </summary>
		/// <param name="walkable">Проходимая ячейка или нет</param>
		/// <param name="index">Номер материала и текстуры (индекс коллекции текстур)</param>
		public MapCell( bool walkable, int index )
		{
			this.walkable = walkable;
			this.index = index;
			entity = EntityType.None;
		}
	}
}
