/*
 * Maps a type name such as "Character 20", "Currency" or "date" to a DataType, ColLength and
 * ColPrec, all set once in the constructor. Everything else is derived from DataType: SQL column
 * and parameter text, SqlDbType and CLR types, default and empty values, and comparisons. Names
 * the constructor does not match keep the field defaults of NCHAR, 10 and 0. String inputs are
 * parsed with the StrToDt, ValD and ValI extensions, chosen by DataType.
 */
using System;
using System.Data;
using EldaRo.ToolCommon.StringModel;
using System.Globalization;


namespace EldaRo.CalrivexDataQuery
{
	/// <summary>
	/// IWB的数据类型
	/// </summary>
	public class CalrivexDataType
	{
		public string TypeString { get; }

        public readonly int ColLength = 10;          //长度

		public readonly int ColPrec = 0;              //小数

		public readonly string DataType = "NCHAR";   //IWB的类型

		/// <summary>
		/// Matching is exact and case-sensitive, so "Character 20" gives NCHAR (20) but "character
		/// 20" or "Character 40" keeps the defaults. Readonly fields may be reassigned here because
		/// this is the constructor, so each case replaces the field initializers.
		/// </summary>
		public CalrivexDataType(string pcType)
		{
			TypeString = pcType;
            switch (pcType)
			{
				case "Character 1":
				case "Switch":
					DataType = "NCHAR";
					ColLength = 1;
					ColPrec = 0;
					break;
					
				case "Character 3":
					DataType = "NCHAR";
					ColLength = 3;
					ColPrec = 0;
					break;

				case "Character 5":
					DataType = "NCHAR";
					ColLength = 5;
					ColPrec = 0;
					break;

				case "Character 10":
					DataType = "NCHAR";
					ColLength = 10;
					ColPrec = 0;
					break;
 
				case "Character 15":
					DataType = "NCHAR";
					ColLength = 15;
					ColPrec = 0;
					break;

				case "Character 20":
					DataType = "NCHAR";
					ColLength = 20;
					ColPrec = 0;
					break;

				case "Character 25":
					DataType = "NCHAR";
					ColLength = 25;
					ColPrec = 0;
					break;

				case "Character 30":
					DataType = "NCHAR";
					ColLength = 30;
					ColPrec = 0;
					break;

				case "Character 35":
					DataType = "NCHAR";
					ColLength = 35;
					ColPrec = 0;
					break;

				case "Character 50":
					DataType = "NCHAR";
					ColLength = 50;
					ColPrec = 0;
					break;
				
                case "Character 100":
				case "String":
					DataType = "NCHAR";
					ColLength = 100;
					ColPrec = 0;
					break;

				case "Character 200":
					DataType = "NCHAR";
					ColLength = 200;
					ColPrec = 0;
					break;
 
				// The lower-case names "string", "decimal" and "date" match the option values
				// from GetDataTypeSelectStr.
				case "Character 1000":
				case "NCHAR":
				case "string":
					DataType = "NCHAR";
					ColLength = 1000;
					ColPrec = 0;
					break;
					
				case "Integer":
				case "int":
					DataType = "INT";
					ColLength = 10;
					ColPrec = 0;
					break;

				case "Date":
				case "date":
				case "Datetime":
					DataType = "DATETIME";
					ColLength = 18;
                    ColPrec = 0;
					break;

				// All five spellings give NUMERIC with 18 digits and 8 decimals; Currency below
				// differs only in having 2 decimals.
				case "Numeric":
				case "Number":
				case "Num":
				case "decimal":
				case "double":
					DataType = "NUMERIC";
					ColLength = 18;
                    ColPrec = 8;
					break;

				case "Currency":
					DataType = "NUMERIC";
                    ColLength = 18;
                    ColPrec = 2;
					break;

				// Text and Image have length 0, so CreateStr and SpDefinition emit only the bare
				// type name for them.
				case "Text":
					DataType = "NTEXT";
					ColLength = 0;
					ColPrec = 0;
					break;

				case "Image":
					DataType = "IMAGE";
					ColLength = 0;
					ColPrec = 0;
					break;
			}
		}

		/// <summary>
		/// The first option is empty and preselected; the other values string, decimal and date are
		/// names the constructor accepts.
		/// </summary>
		public static string GetDataTypeSelectStr()
		{
			string lcStr = "";

			lcStr = lcStr + "<option value=\"\" selected>请选择变量类型...</option>";
			lcStr = lcStr + "<option value=\"string\" >字符串</option>";
			lcStr = lcStr + "<option value=\"decimal\" >数字</option>";
			lcStr = lcStr + "<option value=\"date\" >时间</option>";

			return lcStr;
		}

		/// <summary>
		/// Returns negative, zero or positive as poSource sorts before, equal to or after poDest.
		/// Text types are trimmed and compared ordinally, ignoring case, so "abc " equals "ABC".
		/// DATETIME compares parsed dates, and INT, NUMERIC and IMAGE fall through to a decimal
		/// comparison of the ValD results. Both arguments have ToString called on them, so neither
		/// may be null.
		/// </summary>
		public int Compare(Object poSource, Object poDest)
		{
            switch (DataType)
			{
				case "CHAR":
					return String.Compare(poSource.ToString().Trim(), poDest.ToString().Trim(), StringComparison.OrdinalIgnoreCase);
				case "NCHAR":
					return String.Compare(poSource.ToString().Trim(), poDest.ToString().Trim(), StringComparison.OrdinalIgnoreCase);
				case "NTEXT":
					return String.Compare(poSource.ToString().Trim(), poDest.ToString().Trim(), StringComparison.OrdinalIgnoreCase);
				case "DATETIME":
					return DateTime.Compare(poSource.ToString().StrToDt(), poDest.ToString().StrToDt());
			}

			return decimal.Compare(poSource.ToString().ValD(), poDest.ToString().ValD());
		}

		/// <summary>
		/// Chooses the comparison from the runtime type of poObject2, not from a DataType. A string
		/// compares trimmed text ignoring case, a DateTime parses pcValue1 with StrToDt, and any
		/// other type compares both sides through ValD. A null poObject2 returns 0, so it counts as
		/// equal.
		/// </summary>
		public static int CompareStatic(string pcValue1, Object poObject2)
		{
			int lnReturn = 0;
			if(poObject2 == null)
				return lnReturn;

			if(poObject2 is string)
				return String.Compare(pcValue1.Trim(), poObject2.ToString().Trim(), StringComparison.OrdinalIgnoreCase);

			if(poObject2 is DateTime)
				return DateTime.Compare(pcValue1.StrToDt(), (DateTime)poObject2);
			
			return decimal.Compare(pcValue1.ValD(), poObject2.ToString().ValD());
		}

		/// <summary>
		/// Text and date types get single quotes with each embedded quote doubled, so O'Neil
		/// becomes 'O''Neil' and null becomes ''. INT and NUMERIC replace that literal with an
		/// unquoted number, and NUMERIC uses invariant culture so the separator is a dot.
		/// </summary>
		public string GetDefaultSqlStr(string pcDefault)
		{
			string lcDefault = "'" + (pcDefault ?? "").Replace("'", "''") + "'";
			if(DataType == "INT")
				lcDefault = pcDefault.ValI().ToString();
			if(DataType == "NUMERIC")
				lcDefault = pcDefault.ValD().ToString(CultureInfo.InvariantCulture);

			return lcDefault;
		}

		/// <summary>
		/// Numbers are returned bare, and dates use the current culture's short date pattern "d"
		/// inside single quotes. Every other type is put inside double quotes with pcDefault
		/// inserted unchanged.
		/// </summary>
		public string GetStrForExprEval(String pcDefault)
		{
			switch (DataType)
			{
				case "INT":
					return pcDefault.ValI().ToString();
				case "NUMERIC":
					return pcDefault.ValD().ToString(CultureInfo.InvariantCulture);
				case "DATETIME":
                {
                    DateTime loDate = pcDefault.StrToDt();
                    return "'" + loDate.ToString("d") + "'";
                }
			}

			return "\"" + pcDefault + "\"";
		}

		/// <summary>
		/// A value counts as empty when it is zero for INT or NUMERIC, 1900-01-01 for DATETIME, or
		/// blank after trimming for the rest. So "0" is empty for a number column.
		/// </summary>
		public bool IsEmpty(string pcValue)
		{
            switch (DataType)
			{
				case "INT":
					return pcValue.ValI() == 0;
				case "NUMERIC":
					return pcValue.ValD() == 0;
				case "DATETIME":
					return pcValue.StrToDt() == new DateTime(1900, 1, 1);
			}

			return pcValue.Trim() == "";
		}

		public static bool IsTypeNumeric(string pcDataType)
		{
			bool lbReturn = true;

			// The UAndT result is compared only with INT and NUMERIC.
			pcDataType = pcDataType.UAndT();
			if(pcDataType != "INT" && pcDataType != "NUMERIC")
			{
				lbReturn = false;
			}

			return lbReturn;
		}

		public string TranslateValue(string pcDefault)
		{
			string lcDefault = pcDefault;

            // The two checks overlap for NUMERIC: the ValD result replaces the ValI one, so
            // NUMERIC ends as invariant-culture decimal text. Text and IMAGE return pcDefault
            // unchanged.
            if (DataType == "INT" || DataType == "NUMERIC")
				lcDefault = pcDefault.ValI().ToString();
			if(DataType == "NUMERIC")
				lcDefault = pcDefault.ValD().ToString(CultureInfo.InvariantCulture);
			if(DataType == "DATETIME")
				lcDefault = pcDefault.StrToDt().ToString(CultureInfo.InvariantCulture);

			return lcDefault;
		}

		/// <summary>
		/// Any type name containing System.Int, which covers Int16, Int32 and Int64, gives Integer.
		/// Decimal and Double give Numeric and DateTime gives Datetime. All other types, including
		/// String, Boolean and unsigned integers, fall back to Character 10.
		/// </summary>
		public static CalrivexDataType GetCalrivexDataTypeByType(Type poType)
		{
			string lcType = poType.ToString();
			string lcCalrivexType = "Character 10";

			if(lcType.IndexOf("System.Int", StringComparison.Ordinal) >= 0)
			{
				lcCalrivexType = "Integer";
			}
			else
			{
				switch (lcType)
				{
					case "System.Decimal":
					case "System.Double":
						lcCalrivexType = "Numeric";
						break;
					case "System.DateTime":
						lcCalrivexType = "Datetime";
						break;
				}
			}

			return new CalrivexDataType(lcCalrivexType);
		}

		/// <summary>
		/// NCHAR and NUMERIC carry their sizes, so Currency gives "NUMERIC (18, 2)" and Character
		/// 20 gives "NCHAR (20)". INT, DATETIME, NTEXT and IMAGE give the bare name.
		/// </summary>
		public string CreateStr
		{
			get
			{
                string lcReturn = DataType;
                switch (DataType)
				{
					case "NCHAR":
						lcReturn = DataType + " (" + ColLength + ")";
						break;
					case "NUMERIC":
						lcReturn = DataType + " (" + ColLength + ", " + ColPrec.ToString() + ")";
						break;
				}

				return lcReturn;
			}
		}

		public string CalrivexDBTypeString
		{
			get
			{
				// For example "NUMERIC,18,2" for Currency, or "NTEXT,0,0" for Text.
				return DataType.Trim() + "," + ColLength.ToString().Trim() + "," + ColPrec.ToString().Trim();
			}
		}

		/// <summary>
		/// Same as CreateStr except that NCHAR becomes nVarchar of the same length, so Character 20
		/// gives "nVarchar (20)".
		/// </summary>
		public string SpDefinition
		{
			get
			{
				string lcReturn = DataType;
				switch (DataType)
				{
					case "NCHAR":
						lcReturn = "nVarchar (" + ColLength + ")";
                        break;
					case "NUMERIC":
						lcReturn = DataType + " (" + ColLength + ", " + ColPrec.ToString() + ")";
						break;
				}

				return lcReturn;
			}

		}

		public SqlDbType SqlType
		{
			get
			{
				SqlDbType loReturn = SqlDbType.NChar;

				switch (DataType)
				{
					case "INT":
						loReturn = SqlDbType.Int;
						break;
					case "DATETIME":
						loReturn = SqlDbType.DateTime;
						break;
					case "NUMERIC":
						loReturn = SqlDbType.Decimal;
						break;
					case "NTEXT":
						loReturn = SqlDbType.NText;
						break;
					case "IMAGE":
						loReturn = SqlDbType.Image;
						break;
				}
	
                return loReturn;
			}
		}

        /// <summary>
        /// string.IsInterned returns the interned instance or null. Every DataType value here comes
        /// from a literal, and the runtime interns literals, so the switch sees the value. IMAGE
        /// yields null.
        /// </summary>
        public Type CSharpType
		{
            get
			{
				if(DataType == null)
					return null;

                switch (string.IsInterned(DataType))
				{
					case "INT":
						return typeof(int);
					case "DATETIME":
						return typeof(DateTime);
					case "NUMERIC":
						return typeof(decimal);
					case "NCHAR":
					case "NTEXT":
						return typeof(string);
					case "IMAGE":
						break;
				}
	
				return null;
			}

		}

		/// <summary>
		/// Builds empty-value text with StringHelper.Replicate: from ColLength for NCHAR, and from
		/// ColLength and ColPrec joined by a dot for NUMERIC. DATETIME gives the unquoted GetDate()
		/// call, and INT, NTEXT and IMAGE give an empty string.
		/// </summary>
		public string DBEmptyValue
		{
			get
			{
				string lcReturn = "";
                switch (string.IsInterned(DataType))
				{
					case "CHAR":
					case "NCHAR":
					case "TEXT":
		                return StringHelper.Replicate(" ", ColLength);
					case "NUMERIC":
						return StringHelper.Replicate("0", ColLength) + "." + StringHelper.Replicate("0", ColPrec);
					case "DATETIME":
						return "GetDate()";
				}

				return lcReturn;
			}
		}
													  

		public string DefaultValueAsStr
		{
			get
			{
                string lcDefault = "''";
                if (DataType == "INT" | DataType == "NUMERIC")
					lcDefault = "0";
				
				return lcDefault;
            }
		}

        public bool IsDateTime => DataType == "DATETIME";

        public bool IsNumeric => IsTypeNumeric(DataType);

        public bool IsText => DataType == "NTEXT";

        public bool IsImage => DataType == "IMAGE";

		public string CalrivexQueryMethod
		{
			get
			{
				var lcReturn = "";

                switch (string.IsInterned(DataType))
				{
					case "INT":
						lcReturn = "GetInt";
						break;
					case "DATETIME":
						lcReturn = "GetDateTime";
						break;
					case "NUMERIC":
						lcReturn = "GetDecimal";
						break;
					case "NCHAR":
					case "NTEXT":
						lcReturn = "GetString";
						break;
				}
	
				return lcReturn;
			}
		}

		/// <summary>
		/// Returns a name the constructor accepts, but a coarse one. Currency gives Numeric, which
		/// rebuilds as NUMERIC (18, 8), and any NCHAR length gives String, which rebuilds as NCHAR
		/// (100).
		/// </summary>
		public string ParameterType
		{
			get
			{
				string lcReturn = "String";
                switch (string.IsInterned(DataType))
				{
					case "INT":
						lcReturn = "Integer";
						break;
					case "NUMERIC":
						lcReturn = "Numeric";
						break;
					case "DATETIME":
						lcReturn = "Datetime";
						break;
				}

				return lcReturn;
			}
		}

	}
}
