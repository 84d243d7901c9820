// Stand-in for Managed DirectX 9's Microsoft.DirectX.DirectInput keyboard: the keyboard state is
// read from the X server (XQueryKeymap in libX11), which keys are down at that moment, with no
// window messages needed, as DirectInput allows.
using System;
using System.Runtime.InteropServices;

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

		public Device(Guid deviceGuid)
		{
			if (deviceGuid != SystemGuid.Keyboard)
				throw new ArgumentException("Only the system keyboard is available.");
			display = XOpenDisplay(IntPtr.Zero);
			if (display == IntPtr.Zero)
				throw new InvalidOperationException("No X display to read the keyboard from.");
		}

		public void Acquire()
		{
		}

		public void Unacquire()
		{
		}

		/// <summary>
		/// X keycodes 9 to 96 are the scan code plus 8; the arrows and Delete have codes of their own.
		/// </summary>
		public KeyboardState GetCurrentKeyboardState()
		{
			byte[] keys = new byte[32];
			XQueryKeymap(display, keys);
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
			if (display != IntPtr.Zero)
				XCloseDisplay(display);
			display = IntPtr.Zero;
		}
	}
}
