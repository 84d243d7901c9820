using System;
using Microsoft.DirectX.DirectSound;

namespace PunkMan.Game
{
	/// <summary>
	/// Проигрывание звуковых эффектов
	/// </summary>
	public class SoundFX
	{
		/// <summary>
		/// Аудио-события
		/// </summary>
		public enum SFX
		{
			Rum = 0,
			Absinth = 1,
			Killed = 2,
			Killing = 3,
			Blinker = 4,
			None
		}
		/// <summary>
		/// DirectSound объект
		/// </summary>
		Device dev;
		/// <summary>
		/// Буферы
		/// </summary>
		private SecondaryBuffer[] fxs;
		/// <summary>
		/// Громкость
		/// </summary>
		public int Volume
		{
			get 
			{
				// All buffers are set together, so the first loaded buffer's volume stands for
				// all; 0 is returned when none loaded.
				for( int i=0; i<fxs.Length; ++i )
					if( fxs[i] != null )
						return fxs[i].Volume; // return any value
				return 0;
			}
			set
			{
				for( int i=0; i<fxs.Length; ++i )
					if( fxs[i] != null )
						fxs[i].Volume = value;
			}
		}
		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="owner">Окно приложения</param>
		/// <param name="dir">Директория с файлами</param>
		/// <param name="sfxFiles">Список файлов</param>
		public SoundFX(Game owner, string dir, string[] sfxFiles )
		{
			dev = new Device();
			dev.SetCooperativeLevel( owner, CooperativeLevel.Priority );
			// One buffer per SFX value below None; sfxFiles must list the files in enum order and
			// have at least that many entries.
			fxs = new SecondaryBuffer[(int)(SFX.None)];
			for( int i=0; i<(int)(SFX.None); ++i )
			try
			{
				fxs[i] = new SecondaryBuffer( dir + "\\" + sfxFiles[i], dev );
			}
			catch( System.Exception )
			{// Скорее всего файл не найден
				// A missing or unreadable file leaves that effect silent rather than stopping
				// start-up.
				fxs[i] = null;
			}
		}
		/// <summary>
		/// Проиграть файл звука
		/// </summary>
		/// <param name="path">Путь и имя файла</param>
		public void Play( string path )
		{
			// A new buffer is created from disk on every call.
			SecondaryBuffer snd = new SecondaryBuffer( path, dev );
			snd.Play( 0, 0 );
		}
		/// <summary>
		/// Проиграть ранее загруженный звук
		/// </summary>
		/// <param name="effect">Аудио событие</param>
		public void Play( SFX effect )
		{
			if( effect == SFX.None )
				return;
			if( fxs[(int)(effect)] == null )
				return;
			fxs[(int)(effect)].Volume = Volume;
			fxs[(int)(effect)].Play( 0, 0 );
		}
	}
}
