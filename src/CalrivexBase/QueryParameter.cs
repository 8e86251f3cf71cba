/*
 * A query parameter read from colon-separated "hidden:display:mandatory:default" text and written
 * back in the same order by ToString. The hidden and display names are also copied into the base
 * Id and Name.
 */
using EldaRo.CalrivexDataQuery;
using EldaRo.ToolCommon.StringModel;

namespace EldaRo.CalrivexBase
{
    public class QueryParameter : CalrivexIdName
    {
        public QueryParameter(string pcParameter) : base("", "")
        {
            HiddenName = "";
            Mandatory = "Y";
            Default = "";
            // Example: "CODE:Code" gives HiddenName "CODE", DisplayName "Code", Mandatory "Y" and
            // Default "". A one-part text leaves DisplayName null.
            var laArray = StringHelper.StrToArrayEx(pcParameter, ":");
            if (laArray.Length > 0) HiddenName = laArray.GetValue(0).ToString();
            if (laArray.Length > 1) DisplayName = laArray.GetValue(1).ToString();
            if (laArray.Length > 2) Mandatory = laArray.GetValue(2).ToString();
            if (laArray.Length > 3) Default = laArray.GetValue(3).ToString();
            // Copied once here, so a later change to DisplayName does not update Name.
            Id = HiddenName;
            Name = DisplayName;
        }

        public QueryParameter(string pcId, string pcName) : base(pcId, pcName)
        {
            HiddenName = pcId;
            DisplayName = pcName;
            Mandatory = "Y";
            Default = "";
        }

        private string HiddenName { get; }

        public string Default { get; set; }

        public string DisplayName { get; set; }

        /// <summary>
        /// Mandatory is the stored text. Setting this writes "Y" or "N" and reading it parses the
        /// text with StrToBool.
        /// </summary>
        public bool IsMandatory
        {
            get => StringHelper.StrToBool(Mandatory);
            set => Mandatory = value ? "Y" : "N";
        }

        public string Mandatory { get; set; }

        public override string ToString()
        {
            return HiddenName.Trim() + ":" + DisplayName + ":" + Mandatory + ":" + Default;
        }
    }
}
