namespace IxtaVik
{
	public enum TzFieldType
	{
		Binary,
		Bool,
		Bit = Bool,
		Date,
		DateMin,
		DateTime,
		DB2Date,
		Decimal0,
		Decimal1,
		Enum,
		False,
		Guid,
		GUID = Guid,
		Integer0,
		Integer1,
		Integer1m,
		MSSQLDate,
		MSSQLSmallDate,
		ODBCDate,
		ODBCTimeStamp,
		SqlDateMin,
		String,
		True,
		VarChar,
		WideVarChar
	}
}
