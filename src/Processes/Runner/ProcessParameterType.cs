namespace EldaRo.Processes.Runner
{
    /// <summary>
    /// 流程参数类型
    /// </summary>
    public enum ProcessParameterType
    {
        /// <summary>
        /// 过滤字段
        /// </summary>
        FilterField,
        /// <summary>
        /// 用户输入文件
        /// </summary>
        File,
        /// <summary>
        /// 打印设置
        /// </summary>
        PrinterSetting,
        /// <summary>
        /// Values are implicit from 0, so Folder is 3; reordering the members changes every value.
        /// </summary>
        Folder,
    }

}
