/*
 * Reads localised strings and embedded bitmaps from this assembly. String lookups fall back to
 * returning the key itself, so callers always get displayable text. A missing bitmap yields null.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Valmebex.Utilities;

namespace Valmebex.Logger.XiLog.HW
{
	/// <summary>
	/// handles all resource management for the assembly
	/// </summary>
	public class XiLogRes
	{
		// Keys are matched whatever their case: some are made from the logger's replies ("sr" + "PRESSURE").
		private static ResourceManagerEx resMan = new ResourceManagerEx("Valmebex.Logger.XiLog.HW.Language", System.Reflection.Assembly.GetExecutingAssembly()) { IgnoreCase = true };

		//------------------------------------------------------------
		private XiLogRes(){}
		
		//------------------------------------------------------------
		public static string GetResourceString(string ID)
		{
			try
			{
				// An empty result, or any exception (including a null result failing on
				// `.Length`), makes the key itself the returned text.
				string strToReturn = resMan.GetString(ID);
				return strToReturn.Length == 0?ID:strToReturn;
			}
			catch
			{
				// make sure we never miss out on anything
				return ID;
			}
		}

		//------------------------------------------------------------
		public static string GetTitle()
		{
			return XiLogRes.GetResourceString("srTitle");
		}

		//------------------------------------------------------------
		public static string GetErrorTitle()
		{
			return GetResourceString("srErrTitle");
		}

		//------------------------------------------------------------
		public static string GetErrorTitle2(object parent)
		{
			// A null parent gives the plain error title. Otherwise the srErrTitle2 text is
			// concatenated directly in front of `parent.ToString()`.
			if (parent == null)
			{
				return GetResourceString("srErrTitle");
			}

			string strFormat = GetResourceString("srErrTitle2");
			if (strFormat == null)
			{
				return parent.ToString();
			}

			return (strFormat + parent.ToString());
		}

		//------------------------------------------------------------
		public static Bitmap GetBitmap(string name)
		{
			Assembly objAssembly = Assembly.GetExecutingAssembly();
			object objBitmap = null;
			try
			{
				// The name "Logo" maps to resource "Valmebex.Logger.XiLog.HW.Images.Logo.bmp".
				string strResourceName = 
					String.Format("Valmebex.Logger.XiLog.HW.Images.{0}.bmp", name); 
				// A missing resource gives a null stream, so the Bitmap constructor throws; the
				// catch below swallows it and the method returns null.
				objBitmap = new Bitmap(objAssembly.GetManifestResourceStream(strResourceName));
			}
			catch(Exception)
			{
			}

			if(objBitmap != null && objBitmap is Bitmap)
				return (Bitmap)objBitmap;
			return null;
		}
	}
}
