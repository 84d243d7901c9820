using System;
using System.Collections;
using System.IO;
using Microsoft.DirectX.AudioVideoPlayback;


namespace PunkMan.Game
{
	/// <summary>
	/// Для проигрывания фоновых мелодий
	/// </summary>
	public class Jukebox: IDisposable
	{
		/// <summary>
		/// Номер текущей композиции
		/// </summary>
		protected int itemNo = 0;
		/// <summary>
		/// Проигрыватель
		/// </summary>
		protected Audio playback;
		/// <summary>
		/// Список воспроизведения - ссылки на файлы с композициями
		/// </summary>
		protected ArrayList playlist;
		/// <summary>
		/// Stored so that volume set before the first Play is applied when the Audio object is
		/// created.
		/// </summary>
		private int volume;

		/// <summary>
		/// конструктор
		/// </summary>
		public Jukebox()
		{
			playlist = new ArrayList();
		}

		/// <summary>
		/// Громкость
		/// </summary>
		public int Volume
		{
			get { return volume; }
			set
			{
				if( playback!= null )
					playback.Volume = value;
				volume = value;
			}
		}
		
		/// <summary>
		/// Добавляем композицию к плэй листу
		/// </summary>
		/// <param name="fileName">Путь и имя файла</param>
		public void AddSong( string fileName )
		{
			playlist.Add( fileName );
		}

		/// <summary>
		/// Включить
		/// </summary>
		public void Play()
		{
			if( playlist.Count < 1 )
				return;
			// itemNo is clamped here because Clear can shrink the playlist below the current
			// index.
			if( itemNo < 0 )
				itemNo = 0;
			if( itemNo >= playlist.Count )
				itemNo = 0;
			if( playback != null )
			{
				if( playback.Playing )
					playback.Stop();
				playback.Open( (String)playlist[itemNo] );
				playback.Volume = volume;
			}
			else
			{
				playback = new Audio( (String)playlist[itemNo] );
				// The Ending handler is attached only once, on first creation; later tracks reuse
				// the same Audio object through Open.
				playback.Ending +=
					new EventHandler( OnEnding );
				playback.Volume = volume;
			}
			playback.Play();
		}
		/// <summary>
		/// Предыдущая композиция
		/// </summary>
		public void Prev()
		{
			// Prev and Next assume Play has already created playback and throw otherwise.
			if( playback.Playing )
				playback.Stop();
			itemNo--;
			if( itemNo < 0 )
				itemNo = playlist.Count-1;
			Play();
		}
		/// <summary>
		/// Следующая композиция
		/// </summary>
		public void Next()
		{
			if( playback.Playing )
				playback.Stop();
			itemNo++;
			if( itemNo >= playlist.Count )
				itemNo = 0;
			Play();
		}
		/// <summary>
		/// Очистка плей листа
		/// </summary>
		public void Clear()
		{
			playlist.Clear();
		}
		/// <summary>
		/// Остановить проигрывание
		/// </summary>
		public void Stop()
		{
			if( playback != null && playback.Playing )
				playback.Stop();
		}

		/// <summary>
		/// Обработка окончания трека
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void OnEnding( object sender, EventArgs args )
		{
			// Moving to the next track on end makes the playlist loop forever, wrapping to the
			// first song.
			Next();
		}

		/// <summary>
		/// Добавление в плейлист всех файлов, которые есть в заданной папке.
		/// </summary>
		/// <param name="dir"></param>
		public void PlaylistFromDirectory( string dir )
		{
			DirectoryInfo di = new DirectoryInfo( dir );
			FileInfo[] files = di.GetFiles();
			// Every file in the folder is added, with no filter on extension.
			foreach( FileInfo fi in files )
				AddSong( fi.FullName );
		}

		/// <summary>
		/// освобождение
		/// </summary>
		public void Dispose()
		{
			if( playback == null )
				return;
			if( playback.Playing )
				playback.Stop();
			playback.Dispose();
		}
	}
}
