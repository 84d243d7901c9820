// Stand-in for Managed DirectX 9's Microsoft.DirectX.DirectInput keyboard: the keyboard state is
// read from the X server (XQueryKeymap in libX11), which keys are down at that moment, with no
// window messages needed, as DirectInput allows. The device samples the keymap about every
// millisecond on a thread of its own, so a key that went down and up between two reads (a tap
// shorter than a frame) reads as down once; taps between two reads are read one a read, in order.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace Microsoft.DirectX.DirectInput
{
	/// <summary>
	/// DirectInput's key codes (the PC keyboard's scan codes).
	/// </summary>
	public enum Key
	{
		Escape = 1,
		Back = 14,
		Q = 16, W, E, R, T, Y, U, I, O, P,
		Return = 28,
		A = 30, S, D, F, G, H, J, K, L,
		Z = 44, X, C, V, B, N, M,
		LeftAlt = 56,
		Up = 200,
		UpArrow = Up,
		Left = 203,
		Right = 205,
		Down = 208,
		DownArrow = Down,
		Delete = 211
	}

	public static class SystemGuid
	{
		public static readonly Guid Keyboard = new Guid("3c1c4f0e-6a62-4d0e-9b57-2a0c8f3e5d11");
	}

	public class KeyboardState
	{
		private readonly bool[] down;

		internal KeyboardState(bool[] down)
		{
			this.down = down;
		}

		public bool this[Key key]
		{
			get { return down[(int)key]; }
		}
	}

	public class Device : IDisposable
	{
		[DllImport("libX11.so.6")]
		private static extern IntPtr XOpenDisplay(IntPtr name);

		[DllImport("libX11.so.6")]
		private static extern int XQueryKeymap(IntPtr display, byte[] keys);

		[DllImport("libX11.so.6")]
		private static extern int XCloseDisplay(IntPtr display);

		private IntPtr display;
		private readonly byte[] now = new byte[32];
		// Keys that went down and are not read yet, a stroke a read, oldest first. A key that goes
		// down while the newest stroke's key is still held joins it (Alt+Return).
		private readonly List<byte[]> strokes = new List<byte[]>();
		private readonly Thread sampler;
		private volatile bool sampling = true;

		public Device(Guid deviceGuid)
		{
			if (deviceGuid != SystemGuid.Keyboard)
				throw new ArgumentException("Only the system keyboard is available.");
			display = XOpenDisplay(IntPtr.Zero);
			if (display == IntPtr.Zero)
				throw new InvalidOperationException("No X display to read the keyboard from.");
			XQueryKeymap(display, now);
			sampler = new Thread(delegate() { while (sampling) { Sample(); Thread.Sleep(1); } });
			sampler.IsBackground = true;
			sampler.Start();
		}

		private void Sample()
		{
			byte[] keys = new byte[32];
			XQueryKeymap(display, keys);
			lock (strokes)
			{
				byte[] newest = strokes.Count > 0 ? strokes[strokes.Count - 1] : null;
				byte[] wentDown = new byte[32];
				bool anyDown = false, held = false;
				for (int i = 0; i < keys.Length; i++)
				{
					wentDown[i] = (byte)(keys[i] & ~now[i]);
					anyDown |= wentDown[i] != 0;
					held |= newest != null && (newest[i] & keys[i]) != 0;
					now[i] = keys[i];
				}
				if (anyDown && held)
					for (int i = 0; i < keys.Length; i++)
						newest[i] |= wentDown[i];
				else if (anyDown)
					strokes.Add(wentDown);
			}
		}

		public void Acquire()
		{
		}

		public void Unacquire()
		{
		}

		/// <summary>
		/// The oldest stroke not read yet, and the keys held now that no later stroke holds. X keycodes
		/// 9 to 96 are the scan code plus 8; the arrows and Delete have codes of their own.
		/// </summary>
		public KeyboardState GetCurrentKeyboardState()
		{
			byte[] keys = new byte[32];
			lock (strokes)
			{
				byte[] oldest = new byte[32], later = new byte[32];
				if (strokes.Count > 0)
				{
					oldest = strokes[0];
					strokes.RemoveAt(0);
				}
				foreach (byte[] stroke in strokes)
					for (int i = 0; i < later.Length; i++)
						later[i] |= stroke[i];
				for (int i = 0; i < keys.Length; i++)
					keys[i] = (byte)(oldest[i] | (now[i] & ~later[i]));
			}
			bool[] down = new bool[256];
			for (int keycode = 9; keycode < 256; keycode++)
			{
				if ((keys[keycode / 8] & (1 << (keycode % 8))) == 0)
					continue;
				switch (keycode)
				{
					case 111: down[(int)Key.Up] = true; break;
					case 113: down[(int)Key.Left] = true; break;
					case 114: down[(int)Key.Right] = true; break;
					case 116: down[(int)Key.Down] = true; break;
					case 119: down[(int)Key.Delete] = true; break;
					default:
						if (keycode <= 96)
							down[keycode - 8] = true;
						break;
				}
			}
			return new KeyboardState(down);
		}

		public void Dispose()
		{
			sampling = false;
			sampler.Join();
			if (display != IntPtr.Zero)
				XCloseDisplay(display);
			display = IntPtr.Zero;
		}
	}
}
