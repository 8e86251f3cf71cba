/*
 * Holds one named runtime variable whose value is coerced to fit its data type. Date types keep
 * DateTime values and convert anything else through StringHelper.StrToDt, numeric types convert
 * through StringHelper.ValD, and other types store the value as given. Str2Variable builds a
 * variable from colon-separated "name:type:value" text and passes the value through the same
 * setter. Variable2Str writes a bracketed "[name:type:value]" string, using GetStringValue so
 * dates are formatted by StringHelper.DtToStr.
 */
using System;
using EldaRo.CalrivexDataQuery;
using EldaRo.ToolCommon.StringModel;
using Newtonsoft.Json;

namespace EldaRo.CalrivexBase
{
    public class CalrivexRtVariable
    {
        private object _varValue;

        public CalrivexRtVariable(string pcVarName, string pcVarType = "NCHAR")
        {
            VarName = StringHelper.UAndT(pcVarName);
            DataType = new CalrivexDataType(pcVarType);
        }

        public string VarName { get; }

        /// <summary>
        /// When nothing has been stored, the getter stores a default and returns it: StrToDt("")
        /// for date types, 0 for numeric types and "" for all others.
        /// </summary>
        public object VarValue
        {
            get
            {
                if (_varValue == null)
                {
                    if (DataType.IsDateTime)
                        _varValue = StringHelper.StrToDt("");
                    else if (DataType.IsNumeric)
                        _varValue = 0;
                    else
                        _varValue = "";
                }
                return _varValue;
            }
            // A null value gets the same per-type default as the getter. The early returns stop
            // the date and numeric branches from falling through to the raw assignment at the end.
            set
            {
                if (DataType.IsDateTime)
                {
                    if (value == null)
                        _varValue = StringHelper.StrToDt("");
                    else if (value is DateTime)
                        _varValue = value;
                    else
                        _varValue = StringHelper.StrToDt(value.ToString());
                    return;
                }
                if (DataType.IsNumeric)
                {
                    if (value == null)
                        _varValue = 0;
                    else
                        _varValue = StringHelper.ValD(value.ToString());
                    return;
                }
                if (value == null)
                    _varValue = "";
                else
                    _varValue = value;
            }
        }

        [JsonIgnore]
        public CalrivexDataType DataType { get; }

        /// <summary>
        /// Returns this so construction and assignment can be chained, as Str2Variable does.
        /// </summary>
        public CalrivexRtVariable SetValue(object value)
        {
            VarValue = value;
            return this;
        }

        /// <summary>
        /// Reads the field rather than VarValue, so a variable never assigned gives "" instead of
        /// its type default.
        /// </summary>
        public string GetStringValue()
        {
            var lcResult = "";
            if (_varValue != null) lcResult = _varValue.ToString();
            if (DataType.IsDateTime && _varValue is DateTime)
                lcResult = StringHelper.DtToStr((DateTime)_varValue);
            return lcResult;
        }

        /// <summary>
        /// Example: "a:NCHAR:hello" gives a name of UAndT("a"), type NCHAR and value "hello". A
        /// missing type defaults to NCHAR and a missing value to "".
        /// </summary>
        public static CalrivexRtVariable Str2Variable(string str)
        {
            var laVariable = StringHelper.StrToArray(str, ":");
            var lcVarName = "";
            var lcVarType = "NCHAR";
            object loValue = "";

            if (laVariable.Length > 0) lcVarName = StringHelper.UAndT(laVariable[0]);
            if (laVariable.Length > 1) lcVarType = laVariable[1];
            if (laVariable.Length > 2) loValue = laVariable[2];
            return new CalrivexRtVariable(lcVarName, lcVarType).SetValue(loValue);
        }

        /// <summary>
        /// Colons inside the name or value are written unchanged.
        /// </summary>
        public static string Variable2Str(CalrivexRtVariable v)
        {
            return "[" + v.VarName + ":" + v.DataType.TypeString + ":" + v.GetStringValue() + "]";
        }
    }
}
