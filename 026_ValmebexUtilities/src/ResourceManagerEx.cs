using System;
using System.Reflection;
using System.Resources;

namespace Valmebex.Utilities
{
	/// <summary>
	/// A ResourceManager whose GetString answers null, rather than throwing, when the resources or the key are missing.
	/// </summary>
	public class ResourceManagerEx : ResourceManager
	{
		//----------------------------------------------------------------
		public ResourceManagerEx(string a_sBaseName, Assembly a_objAssembly)
			: base(a_sBaseName, a_objAssembly)
		{
		}

		//----------------------------------------------------------------
		public override string GetString(string a_sName)
		{
			try
			{
				return base.GetString(a_sName);
			}
			catch (MissingManifestResourceException)
			{
				return null;
			}
		}
	}
}
