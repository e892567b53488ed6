using System;
using System.Windows.Forms;

namespace DalleRex.CommonLib
{
	/// <summary>
	/// The label of the program's dialogs (used as a designer control, as a Label).
	/// </summary>
	public class LabelEx : Label
	{
	}
}
