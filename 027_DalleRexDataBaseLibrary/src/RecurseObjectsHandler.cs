using System;
using DalleRex.CommonData;

namespace DalleRex.DataBaseLibrary
{
	/// <summary>
	/// Called by DataBase.RecurseObjects for each node it visits, with the state it was given; a_bIsFirstPass is true
	/// for the node the walk starts from. A non-null answer ends the walk and is returned.
	/// </summary>
	public delegate PWObject RecurseObjectsHandler(PWObject a_objPWObject, object a_objState, bool a_bIsFirstPass);
}
