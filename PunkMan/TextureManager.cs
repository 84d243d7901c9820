/*
 * Loads the textures named in a list file into an array. Activate binds one of them by index to
 * texture stage 0 with fixed colour settings.
 */
using Microsoft.DirectX.Direct3D;
using System.IO;
using System.Collections.ObjectModel;
namespace PunkMan
{
	public class TextureManager
	{
		private Device dev;
		private Texture[] textureList;
		public Texture[] TextureList
		{
			get
			{
				return this.textureList;
			}
		}
		public TextureManager(Device dev, string path)
		{
			this.dev = dev;
			Collection<Texture> collection = new Collection<Texture>();
			// Each line of texture.list names a file relative to path. The list is closed when a
			// texture fails to load too.
			using (StreamReader streamReader = new StreamReader(new FileStream(path + "\\texture.list", FileMode.Open)))
			{
				while (!streamReader.EndOfStream)
				{
					string text = path + "\\" + streamReader.ReadLine();
					if (File.Exists(text))
					{
						collection.Add(TextureLoader.FromFile(dev, text));
					}
				}
			}
			this.textureList = new Texture[collection.Count];
			for (int i = 0; i < collection.Count; i++)
			{
				this.textureList[i] = collection[i];
			}
		}
		public void Activate(int texNo)
		{
			// Out-of-range numbers are ignored and leave the current binding unchanged. Otherwise
			// the texture colour is multiplied by the vertex diffuse colour, and the stage's alpha
			// operation is disabled.
			if (texNo < 0 || texNo >= this.textureList.Length)
			{
				return;
			}
			this.dev.SetTexture(0, this.textureList[texNo]);
			this.dev.TextureState[0].ColorOperation = TextureOperation.Modulate;
			this.dev.TextureState[0].ColorArgument1 = TextureArgument.TextureColor;
			this.dev.TextureState[0].ColorArgument2 = TextureArgument.Diffuse;
			this.dev.TextureState[0].AlphaOperation = TextureOperation.Disable;
		}
	}
}
