/*
 * Lazily creates and caches one resource manager for this assembly's
 * "PunkMan.Properties.Resources" table, and holds a settable culture beside it.
 */
using System.Reflection;
using System.Resources;
using System.Globalization;
using System.ComponentModel;

namespace PunkMan.Properties
{
	/// <summary>
	/// Ресурсы 
	/// </summary>
	class Resources
	{
		private static ResourceManager _resMgr;
		private static CultureInfo _resCulture;

		internal Resources()
		{
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static ResourceManager ResourceManager
		{
			get
			{
				// The manager is created on the first read and then reused, so later reads return
				// the same instance.
				if (_resMgr == null)
				{
					ResourceManager temp=new ResourceManager("PunkMan.Properties.Resources",typeof(Resources).Assembly);
					_resMgr=temp;
				}
				return _resMgr;
			}
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static CultureInfo Culture
		{
			// The culture is null until a caller sets it.
			get{return _resCulture;}set{_resCulture=value;}
		}
	}
}
