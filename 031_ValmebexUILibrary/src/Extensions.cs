using System;
using System.Collections.Generic;
using System.Resources;

namespace Valmebex.UILibrary
{
	/// <summary>Extension methods of the user interface library.</summary>
	public static class Extensions
	{
		//----------------------------------------------------------------
		/// <summary>
		/// The translation of an enum value: the string of key a_sKeyPrefix + its name in the resources. Where the value
		/// has several names, the first that has a string wins; with none, the value's name.
		/// </summary>
		public static string ToTranslatedString(this Enum a_eValue, Type a_objEnumType, ResourceManager a_objResources, string a_sKeyPrefix)
		{
			foreach (string sName in Enum.GetNames(a_objEnumType))
			{
				if (Enum.Parse(a_objEnumType, sName).Equals(a_eValue))
				{
					string sText = a_objResources.GetString(a_sKeyPrefix + sName);
					if (!string.IsNullOrEmpty(sText))
					{
						return sText;
					}
				}
			}
			return a_eValue.ToString();
		}

		//----------------------------------------------------------------
		/// <summary>The items from the last to the first, without copying the list.</summary>
		public static IEnumerable<T> FastReverse<T>(this List<T> a_objList)
		{
			for (int i = a_objList.Count - 1; i >= 0; i--)
			{
				yield return a_objList[i];
			}
		}
	}
}
