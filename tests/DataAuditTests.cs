/*
 * Checks, over four readings, that AuditObject counts the NO_VALUE marker as missing but not zero,
 * exactly 0.0 as zero, and both 1e-12 and -9999.0 as neither.
 */
using System;
using DalleRex.CommonData;
using DalleRex.DataAudit;
using Xunit;

namespace DalleRex.Tests
{
	/// <summary>
	/// 007 DalleRex.DataAudit: the missing-data and zero-data checks of an audited reading.
	/// </summary>
	public class DataAuditTests
	{
		[Theory]
		[InlineData(LoggingFunction.NO_VALUE, true, false)]
		[InlineData(0.0, false, true)]
		[InlineData(1e-12, false, false)]
		[InlineData(-9999.0, false, false)]
		public void SortsMissingAndZeroReadings(double value, bool missing, bool zero)
		{
			AuditObject reading = new AuditObject(value, new DateTime(2020, 5, 1, 12, 0, 0));
			Assert.Equal(missing, reading.SortMissingData());
			Assert.Equal(zero, reading.SortZeroData());
		}
	}
}
