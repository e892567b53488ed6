using System;
using System.Resources;
using System.Reflection;

namespace Valmebex.Logger.XiLog.Wmr.DB
{
	/// <summary>
	/// <see cref="MessageFormat"/> describes the various formats that a message can be sent in.
	/// </summary>
	public class MessageFormat
	{
		/// <summary>
		/// The format for <see cref="MessageFormat"/>
		/// </summary>
		public enum MessageFormatEnum {
			/// <summary> Day:8-Hour:2-Month:3-Year:4-Time:8,4588/03/2003 </summary>
			TypeOne		= 1,
			/// <summary> Day:8-Hour:2-Mon:3-Year:4-Time:8,4588/Mar/2003 </summary>
			TypeTwo		= 2,
			/// <summary> Mon:3\Day:8\Yea:2-Hour:2-Time:8,Mar\08\03 23:48 4588 </summary>
			TypeThree		= 3,
			///<summary> Mon:3\Day:8\Year:4-Hour:2-Time:8,Mar\08\2003 23:48 4588  </summary>
			TypeFour		= 4,
			/// <summary> Format 3 with Meter Reading instead of index </summary>
			TypeFive		= 5
		};

		/// <summary> Resource Manager to load resources from </summary>
		private static ResourceManager resourceManager =
			new ResourceManager("WmrLoggerDB.Language", Assembly.GetExecutingAssembly());

		/// <summary>
		/// Defaults to TypeOne, although every constructor shown sets it explicitly.
		/// </summary>
		private MessageFormatEnum m_enMessageFormatEnum = MessageFormatEnum.TypeOne;

		/// <summary>
		/// The returned <see cref="MessageFormat.MessageFormatEnum"/>
		/// </summary>
		public MessageFormatEnum enMessageFormat
		{
			get{ return m_enMessageFormatEnum; }
		}

		/// <summary>
		/// Returns a descripton of this format
		/// </summary>
		public string Description
		{
			// Forwards to the short description so data bound lists show the same text as
			// ToString.
			get { return ToString(); }
		}
	
		/// <summary>
		/// Returns a long descripton of this format
		/// </summary>
		public string LongDescription
		{
			get { return ToString(true); }
		}


		/// <summary>
		/// Constructs a default instance of a <see cref="MessageFormat"/>
		/// </summary>
		/// <param name="a_enMessageFormatEnum">The <see cref="MessageFormat.MessageFormatEnum"/> member to construct this <see cref="MessageFormat"/> with</param>
		public MessageFormat(MessageFormatEnum a_enMessageFormatEnum)
		{
			m_enMessageFormatEnum = a_enMessageFormatEnum;
		}

		/// <summary>
		/// Returns a list of <see cref="MessageFormat"/>s
		/// </summary>
		public static MessageFormat[] GetUnits()
		{
			// The array order sets the order in which formats are listed; a new enum member must
			// be added here and in GetDescription.
			return new MessageFormat[] {
										   new MessageFormat(MessageFormatEnum.TypeOne),
										   new MessageFormat(MessageFormatEnum.TypeTwo),
										   new MessageFormat(MessageFormatEnum.TypeThree),
										   new MessageFormat(MessageFormatEnum.TypeFour),
										   new MessageFormat(MessageFormatEnum.TypeFive)};
		}

		/// <summary>
		/// Gets the descripton of a <see cref="MessageFormat"/> as a result of a given format
		/// </summary>
		/// <param name="a_enDataUnits"><see cref="MessageFormatEnum"/></param>
		/// <param name="a_blnLongDescription">True if a long description is required</param>
		/// <returns>String</returns>
		public static string GetDescription(MessageFormatEnum a_enDataUnits, bool a_blnLongDescription)
		{
			// An undefined enum value returns this empty string rather than throwing.
			string strDescription = "";
			switch(a_enDataUnits)
			{
				case MessageFormatEnum.TypeOne:
					// Each format has a short and a long resource key; the long key is the short
					// key with the suffix Long, and both must exist in the resource file or
					// GetString returns null.
					if(a_blnLongDescription){strDescription = resourceManager.GetString("srTypeOneLong");}else{strDescription = resourceManager.GetString("srTypeOne");}
					break;
				case MessageFormatEnum.TypeTwo:
					if(a_blnLongDescription){strDescription = resourceManager.GetString("srTypeTwoLong");}else{strDescription = resourceManager.GetString("srTypeTwo");}
					break;
				case MessageFormatEnum.TypeThree:
					if(a_blnLongDescription){strDescription = resourceManager.GetString("srTypeThreeLong");}else{strDescription = resourceManager.GetString("srTypeThree");}
					break;
				case MessageFormatEnum.TypeFour:
					if(a_blnLongDescription){strDescription = resourceManager.GetString("srTypeFourLong");}else{strDescription = resourceManager.GetString("srTypeFour");}
					break;
				case MessageFormatEnum.TypeFive:
					if(a_blnLongDescription){strDescription = resourceManager.GetString("srTypeFiveLong");}else{strDescription = resourceManager.GetString("srTypeFive");}
					break;
			}
			return strDescription;
		}

		/// <summary>
		/// Returns a description of this <see cref="MessageFormat"/>
		/// </summary>
		public override string ToString()
		{
			// The parameterless override must give the short form because Description relies on
			// it.
			return ToString(false);
		}

		/// <summary>
		/// Returns a long description of this <see cref="MessageFormat"/>
		/// </summary>
		public string ToString(bool a_blnLongDescription)
		{
			return GetDescription(m_enMessageFormatEnum, a_blnLongDescription);
		}
	}
}
