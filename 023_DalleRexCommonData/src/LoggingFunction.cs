namespace DalleRex.CommonData
{
	/// <summary>
	/// A logged channel. This piece holds only the missing-reading sentinel.
	/// </summary>
	public partial class LoggingFunction
	{
		/// <summary>
		/// Marks a missing reading; readers compare stored values with it exactly.
		/// </summary>
		public const double NO_VALUE = -9999.99;
	}
}
