// Stand-in for Managed DirectX 9's Microsoft.DirectX.DirectSound: there is no sound device here,
// so buffers open their files (a missing one throws, as the real loader does) and play nothing.
using System;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectSound
{
	public enum CooperativeLevel { Priority = 2 }

	public enum BufferPlayFlags { Default = 0 }

	public class Device
	{
		public void SetCooperativeLevel(Control owner, CooperativeLevel level)
		{
		}
	}

	public class SecondaryBuffer
	{
		public int Volume { get; set; }

		public SecondaryBuffer(string fileName, Device parent)
		{
			if (!File.Exists(fileName))
				throw new FileNotFoundException("Sound file not found.", fileName);
		}

		public void Play(int priority, BufferPlayFlags flags)
		{
		}
	}
}
