using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using PunkMan.Game;
using Xunit;

// The game keeps static state (Game.running, Game.LogFile) and reads the one X keyboard.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PunkMan.Tests
{
	/// <summary>
	/// Reads and sets the game's private fields, where the game joins its parts.
	/// </summary>
	static class Field
	{
		public static T Get<T>(object owner, string name)
		{
			return (T)Find(owner, name).GetValue(owner);
		}

		public static void Set(object owner, string name, object value)
		{
			Find(owner, name).SetValue(owner, value);
		}

		/// <summary>
		/// Calls a private method that takes no arguments.
		/// </summary>
		public static object Call(object owner, string method)
		{
			return owner.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(owner, null);
		}

		static FieldInfo Find(object owner, string name)
		{
			for (Type t = owner.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (f != null)
					return f;
			}
			throw new MissingFieldException(owner.GetType().Name, name);
		}
	}

	/// <summary>
	/// Presses keys on the X server with xdotool, as a player would, from a thread of its own
	/// while the game's loop runs on the test's thread.
	/// </summary>
	static class Keys
	{
		/// <summary>
		/// Each step holds its key down until its condition holds (10 s at most), then lets go.
		/// </summary>
		public static Thread Press(params Tuple<string, Func<bool>>[] steps)
		{
			Thread t = new Thread(() =>
			{
				foreach (Tuple<string, Func<bool>> step in steps)
				{
					if (step.Item1 != null)
						Xdotool("keydown " + step.Item1);
					Stopwatch watch = Stopwatch.StartNew();
					while (!step.Item2() && watch.ElapsedMilliseconds < 10000)
						Thread.Sleep(1);
					if (step.Item1 != null)
					{
						Xdotool("keyup " + step.Item1);
						Thread.Sleep(50);
					}
				}
			});
			t.IsBackground = true;
			t.Start();
			return t;
		}

		/// <summary>
		/// A step; with a null key it only waits for its condition.
		/// </summary>
		public static Tuple<string, Func<bool>> Hold(string key, Func<bool> until)
		{
			return Tuple.Create(key, until);
		}

		/// <summary>
		/// A condition that holds once it has been asked for the given time.
		/// </summary>
		public static Func<bool> For(int milliseconds)
		{
			Stopwatch watch = null;
			return () => (watch = watch ?? Stopwatch.StartNew()).ElapsedMilliseconds >= milliseconds;
		}

		static void Xdotool(string args)
		{
			using (Process p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false }))
				p.WaitForExit();
		}
	}

	/// <summary>
	/// A game window created and initialised as Main and Run do, with the log in memory.
	/// </summary>
	class GameWindow : IDisposable
	{
		public readonly Game.Game Game;
		readonly MemoryStream log = new MemoryStream();

		public GameWindow(bool showFps = false)
		{
			PunkMan.Game.Game.LogFile = new StreamWriter(log) { AutoFlush = true };
			PunkMan.Game.Game.running = true;
			Game = new Game.Game(showFps);
			Assert.True(Game.Init());
			Game.Show();
		}

		public Microsoft.DirectX.Direct3D.Device Display
		{
			get { return Field.Get<Microsoft.DirectX.Direct3D.Device>(Game, "display"); }
		}

		public Microsoft.DirectX.DirectInput.Device Keyboard
		{
			get { return Field.Get<Microsoft.DirectX.DirectInput.Device>(Game, "keyboard"); }
		}

		public string Log
		{
			get { return System.Text.Encoding.UTF8.GetString(log.ToArray()); }
		}

		public void Dispose()
		{
			Game.Dispose();
		}
	}
}
