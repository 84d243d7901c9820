// Stand-in for Managed DirectX 9's Microsoft.DirectX.AudioVideoPlayback.Audio: opens the file
// (a missing one throws) and plays nothing; a wave file's track ends after its length, raising
// Ending, so a playlist moves on as with real playback.
using System;
using System.IO;
using System.Threading;

namespace Microsoft.DirectX.AudioVideoPlayback
{
	public class Audio : IDisposable
	{
		private int length = Timeout.Infinite;
		private Timer ending;
		private int track;

		public event EventHandler Ending;

		public int Volume { get; set; }

		public bool Playing
		{
			get { return ending != null; }
		}

		public Audio(string fileName)
		{
			Open(fileName);
		}

		/// <summary>
		/// Length in milliseconds of a PCM wave file (data bytes over bytes per second); other
		/// files play until stopped.
		/// </summary>
		public void Open(string fileName)
		{
			Stop();
			using (BinaryReader reader = new BinaryReader(File.OpenRead(fileName)))
			{
				length = Timeout.Infinite;
				if (reader.BaseStream.Length > 44 && new string(reader.ReadChars(4)) == "RIFF")
				{
					reader.BaseStream.Position = 28;
					int bytesPerSecond = reader.ReadInt32();
					if (bytesPerSecond > 0)
						length = (int)((reader.BaseStream.Length - 44) * 1000 / bytesPerSecond);
				}
			}
		}

		public void Play()
		{
			Stop();
			ending = new Timer(OnEnding, ++track, length, Timeout.Infinite);
		}

		private void OnEnding(object playedTrack)
		{
			if ((int)playedTrack != track)
				return;
			Stop();
			if (Ending != null)
				Ending(this, EventArgs.Empty);
		}

		public void Stop()
		{
			Timer timer = ending;
			ending = null;
			if (timer != null)
				timer.Dispose();
		}

		public void Dispose()
		{
			Stop();
		}
	}
}
