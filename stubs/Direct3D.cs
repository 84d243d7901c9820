// Stand-in for Managed DirectX 9's Microsoft.DirectX.Direct3D (and the D3DX parts the game calls).
// The device keeps every state, transform, light, material, stream source and texture set on it
// but draws no geometry. Clear, Font.DrawText and Present work on a back-buffer bitmap the size of
// the window's client area, so text can be seen on the window. Loaders check their files as the
// real ones do; Mesh.FromFile reads the materials of a text .x file.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
	public enum DeviceType { Hardware = 1 }
	[Flags] public enum CreateFlags { SoftwareVertexProcessing = 0x20 }
	public enum DepthFormat { Unknown = 0, D16 = 80 }
	public enum Format { Unknown = 0 }
	public enum SwapEffect { Discard = 1 }
	public enum Cull { None = 1 }
	public enum LightType { Directional = 3 }
	public enum TextureOperation { Disable = 1, Modulate = 4 }
	public enum TextureArgument { Diffuse = 0, TextureColor = 2 }
	public enum TextureFilter { Linear = 2 }
	public enum Blend { SourceColor = 3, DestinationAlpha = 7 }
	public enum PrimitiveType { TriangleStrip = 5 }
	[Flags] public enum ClearFlags { Target = 1, ZBuffer = 2 }
	[Flags] public enum Usage { WriteOnly = 8 }
	public enum Pool { Default = 0 }
	[Flags] public enum LockFlags { None = 0 }
	[Flags] public enum MeshFlags { SystemMemory = 0x110, Managed = 0x220 }
	[Flags] public enum VertexFormats { Position = 0x2, Normal = 0x10, Texture1 = 0x100 }
	[Flags] public enum DrawTextFormat { None = 0, Center = 1, Right = 2 }

	public class PresentParameters
	{
		public bool EnableAutoDepthStencil;
		public DepthFormat AutoDepthStencilFormat;
		public Format BackBufferFormat;
		public bool Windowed;
		public SwapEffect SwapEffect;
	}

	public class RenderStates
	{
		public Cull CullMode { get; set; }
		public bool ZBufferEnable { get; set; }
		public bool Lighting { get; set; }
		public Color Ambient { get; set; }
		public bool AlphaBlendEnable { get; set; }
		public Blend SourceBlend { get; set; }
		public Blend DestinationBlend { get; set; }
	}

	public class Transforms
	{
		public Matrix World { get; set; }
		public Matrix View { get; set; }
		public Matrix Projection { get; set; }
	}

	public class Light
	{
		public LightType Type { get; set; }
		public Color Diffuse { get; set; }
		public Color Specular { get; set; }
		public Vector3 Position { get; set; }
		public Vector3 Direction { get; set; }
		public bool Enabled { get; set; }
	}

	public class TextureState
	{
		public TextureOperation ColorOperation { get; set; }
		public TextureArgument ColorArgument1 { get; set; }
		public TextureArgument ColorArgument2 { get; set; }
		public TextureOperation AlphaOperation { get; set; }
	}

	public class SamplerState
	{
		public TextureFilter MagFilter { get; set; }
		public TextureFilter MinFilter { get; set; }
	}

	/// <summary>
	/// Numbered state blocks (lights, texture stages, samplers), each made on first use.
	/// </summary>
	public class StateCollection<T> where T : new()
	{
		private readonly Dictionary<int, T> states = new Dictionary<int, T>();

		public T this[int index]
		{
			get
			{
				T state;
				if (!states.TryGetValue(index, out state))
					states[index] = state = new T();
				return state;
			}
		}
	}

	public struct Material
	{
		public Color Diffuse { get; set; }
		public Color Ambient { get; set; }
	}

	public class ExtendedMaterial
	{
		public Material Material3D { get; set; }
		public string TextureFilename { get; set; }
	}

	public class Texture
	{
		internal Texture()
		{
		}
	}

	/// <summary>
	/// Passed as null by the game; text is drawn straight onto the device's back buffer.
	/// </summary>
	public class Sprite
	{
	}

	public class Device : IDisposable
	{
		private Control window;
		private Bitmap backBuffer;
		private PresentParameters presentParams;
		private readonly List<VertexBuffer> defaultPoolBuffers = new List<VertexBuffer>();
		private readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
		private VertexBuffer streamSource;

		public event EventHandler DeviceReset;

		public RenderStates RenderState { get; } = new RenderStates();
		public Transforms Transform { get; } = new Transforms();
		public StateCollection<Light> Lights { get; } = new StateCollection<Light>();
		public StateCollection<TextureState> TextureState { get; } = new StateCollection<TextureState>();
		public StateCollection<SamplerState> SamplerState { get; } = new StateCollection<SamplerState>();
		public Material Material { get; set; }
		public VertexFormats VertexFormat { get; set; }

		/// <summary>
		/// This stub keeps only the window and parameters and ignores the adapter, device type and
		/// flags, where Direct3D creates a device and throws if it cannot.
		/// </summary>
		public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags, PresentParameters presentationParameters)
		{
			window = renderWindow;
			presentParams = presentationParameters;
		}

		/// <summary>
		/// Keeps the new parameters, raises DeviceReset, then refills the default-pool buffers
		/// through their Created events, as a lost device's resources are restored.
		/// </summary>
		public void Reset(PresentParameters presentationParameters)
		{
			presentParams = presentationParameters;
			if (DeviceReset != null)
				DeviceReset(this, EventArgs.Empty);
			foreach (VertexBuffer buffer in defaultPoolBuffers.ToArray())
				buffer.RaiseCreated();
		}

		internal void Track(VertexBuffer buffer)
		{
			defaultPoolBuffers.Add(buffer);
		}

		public void SetTexture(int stage, Texture texture)
		{
			textures[stage] = texture;
		}

		public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes)
		{
			streamSource = streamData;
		}

		/// <summary>
		/// Draws nothing in this stub, unlike Direct3D, which renders the primitives from the
		/// stream source.
		/// </summary>
		public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
		{
		}

		public void BeginScene()
		{
		}

		public void EndScene()
		{
		}

		/// <summary>
		/// Fills the back buffer, sized to the window's client area, with the colour.
		/// </summary>
		public void Clear(ClearFlags flags, Color color, float zdepth, int stencil)
		{
			Size size = window.ClientSize;
			if (backBuffer == null || backBuffer.Size != size)
			{
				if (backBuffer != null)
					backBuffer.Dispose();
				backBuffer = new Bitmap(Math.Max(size.Width, 1), Math.Max(size.Height, 1));
			}
			if ((flags & ClearFlags.Target) != 0)
				using (Graphics g = Graphics.FromImage(backBuffer))
					g.Clear(color);
		}

		internal Graphics BackBufferGraphics()
		{
			if (backBuffer == null)
				Clear(ClearFlags.Target, Color.Black, 1.0f, 0);
			return Graphics.FromImage(backBuffer);
		}

		/// <summary>
		/// Shows the back buffer on the window.
		/// </summary>
		public void Present()
		{
			if (backBuffer == null || !window.IsHandleCreated || !window.Visible)
				return;
			using (Graphics g = window.CreateGraphics())
			{
				g.DrawImageUnscaled(backBuffer, 0, 0);
				g.Flush();
			}
		}

		public void Dispose()
		{
			if (backBuffer != null)
				backBuffer.Dispose();
			backBuffer = null;
		}
	}

	public class VertexBuffer
	{
		private readonly Array vertices;

		public event EventHandler Created;

		public VertexBuffer(Type typeVertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool)
		{
			vertices = Array.CreateInstance(typeVertexType, numVerts);
			if (pool == Pool.Default)
				device.Track(this);
		}

		public Array Lock(int offsetToLock, LockFlags flags)
		{
			return vertices;
		}

		public void Unlock()
		{
		}

		internal void RaiseCreated()
		{
			if (Created != null)
				Created(this, EventArgs.Empty);
		}
	}

	public class CustomVertex
	{
		public struct PositionNormalTextured
		{
			public const VertexFormats Format = VertexFormats.Position | VertexFormats.Normal | VertexFormats.Texture1;

			public Vector3 Position;
			public Vector3 Normal;
			public float Tu;
			public float Tv;
		}
	}

	public sealed class TextureLoader
	{
		public static Texture FromFile(Device device, string srcFile)
		{
			if (!File.Exists(srcFile))
				throw new FileNotFoundException("Texture file not found.", srcFile);
			// Only the file's existence is checked here, where Direct3D's loader also reads the
			// image and fails on data it cannot decode.
			return new Texture();
		}
	}

	public class Mesh
	{
		/// <summary>
		/// Loads a text .x file; each Material block gives one subset, its face colour and its
		/// optional TextureFilename.
		/// </summary>
		public static Mesh FromFile(string filename, MeshFlags options, Device device, out ExtendedMaterial[] materials)
		{
			if (!File.Exists(filename))
				throw new FileNotFoundException("Mesh file not found.", filename);
			string text = File.ReadAllText(filename);
			if (!text.StartsWith("xof ") || text.Substring(8, 3) != "txt")
				throw new InvalidDataException("Not a text .x file: " + filename);

			List<ExtendedMaterial> found = new List<ExtendedMaterial>();
			foreach (Match start in Regex.Matches(text, @"\bMaterial\b[^{};]*\{"))
			{
				int end = start.Index + start.Length;
				for (int depth = 1; depth > 0 && end < text.Length; end++)
					depth += text[end] == '{' ? 1 : text[end] == '}' ? -1 : 0;
				string block = text.Substring(start.Index + start.Length, end - start.Index - start.Length);

				ExtendedMaterial material = new ExtendedMaterial();
				MatchCollection numbers = Regex.Matches(block, @"-?\d+(\.\d+)?");
				if (numbers.Count >= 4)
				{
					Material m = new Material();
					m.Diffuse = Color.FromArgb(Channel(numbers[3]), Channel(numbers[0]), Channel(numbers[1]), Channel(numbers[2]));
					material.Material3D = m;
				}
				Match texture = Regex.Match(block, "TextureFilename\\s*\\{\\s*\"([^\"]*)\"");
				if (texture.Success)
					material.TextureFilename = texture.Groups[1].Value;
				found.Add(material);
			}
			materials = found.ToArray();
			// The returned mesh holds no geometry and only the materials are read, where the real
			// loader also reads vertices and faces.
			return new Mesh();
		}

		private static int Channel(Match number)
		{
			float value = float.Parse(number.Value, System.Globalization.CultureInfo.InvariantCulture);
			return (int)(Math.Max(0f, Math.Min(1f, value)) * 255);
		}

		/// <summary>
		/// Draws nothing in this stub, unlike Direct3D, which draws the subset's faces.
		/// </summary>
		public void DrawSubset(int attributeID)
		{
		}
	}

	public class Font
	{
		private readonly Device device;
		private readonly System.Drawing.Font font;

		public Font(Device device, System.Drawing.Font font)
		{
			this.device = device;
			this.font = font;
		}

		/// <summary>
		/// Draws the text into its rectangle on the back buffer; returns the text's height.
		/// </summary>
		public int DrawText(Sprite sprite, string text, Rectangle rect, DrawTextFormat format, Color color)
		{
			// The sprite is ignored and the text is drawn with GDI+ onto the stub's back buffer
			// rather than through Direct3D.
			using (Graphics g = device.BackBufferGraphics())
			using (StringFormat layout = new StringFormat())
			using (Brush brush = new SolidBrush(color))
			{
				layout.Alignment = (format & DrawTextFormat.Center) != 0 ? StringAlignment.Center
					: (format & DrawTextFormat.Right) != 0 ? StringAlignment.Far : StringAlignment.Near;
				g.DrawString(text, font, brush, rect, layout);
				return (int)Math.Ceiling(g.MeasureString(text, font, rect.Width, layout).Height);
			}
		}
	}
}
