// Stand-in for the host platform's API (not the real platform): only the members the parts call.
using System.Data;
using BPMSoft.Core.DB;

namespace BPMSoft.Common
{
	public static class DBUtilities
	{
		/// <summary>
		/// The value of the named column of the reader's current row; the type's default for null.
		/// </summary>
		public static T GetColumnValue<T>(IDataReader reader, string columnName)
		{
			return ValueConverter.Convert<T>(reader.GetValue(reader.GetOrdinal(columnName)));
		}
	}
}
