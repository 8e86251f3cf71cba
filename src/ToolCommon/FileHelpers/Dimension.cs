using NPOI.SS.UserModel;

namespace EldaRo.ToolCommon.FileHelpers
{
    /// <summary>
    /// This is a struct, so assigning it copies the whole value; changing a copy's spans or indexes
    /// leaves the original unchanged.
    /// </summary>
    public struct Dimension
    {
        /// <summary>
        /// The actually StringCell instance.
        /// </summary>
        public ICell DataCell;
        /// <summary>
        /// The row height. 1 means 1 row height.
        /// </summary>
        public int RowSpan;
        /// <summary>
        /// The column width. 1 means 1 column width.
        /// </summary>
        public int ColumnSpan;
        public int FirstRowIndex;
        public int LastRowIndex;
        public int FirstColumnIndex;
        public int LastColumnIndex;
    }
}
