/*
 * A row of named field values with typed getters. Each getter reads the field through the base
 * indexer, trims its string form and converts it with StringHelper.
 */
using System;
using EldaRo.ToolCommon.StringModel;

namespace EldaRo.CalrivexDataQuery
{
    public class CalrivexDataRow : CalrivexBaseAttribute
    {
        public DateTime GetDateTime(string pcField)
        {
            return StringHelper.StrToDt(GetString(pcField));
        }

        public decimal GetDec(string pcField)
        {
            return StringHelper.ValD(GetString(pcField));
        }

        public int GetInt(string pcField)
        {
            return StringHelper.ValI(GetString(pcField));
        }

        public string GetString(string pcField)
        {
            return this[pcField].ToString().Trim();
        }

        /// <summary>
        /// pcDefault is returned only when the trimmed value is empty.
        /// </summary>
        public string GetString(string pcField, string pcDefault)
        {
            var lcResult = GetString(pcField);
            if (lcResult == "") lcResult = pcDefault;
            return lcResult;
        }

        /// <summary>
        /// A null value is stored as "". An existing key is updated through the indexer, and a new
        /// field is added directly under its UAndT form.
        /// </summary>
        public void Set(string pcField, object pcValue)
        {
            var lcField = StringHelper.UAndT(pcField);
            if (pcValue == null) pcValue = "";
            if (_htProperties.ContainsKey(lcField))
                this[pcField] = pcValue;
            else
                _htProperties.Add(lcField, pcValue);
        }
    }
}
