/*
 * Holds the success flag, payload, optional code and message an API call returns; the
 * parameterless and payload constructors set the flag true, while the message constructor defaults
 * it to false.
 */
namespace EldaRo.ToolCommon.StringModel
{
    /// <summary>
    /// api响应结果
    /// </summary>
    public class ResponseResult
    {
        public ResponseResult()
        {
            Success = true;
        }

        public ResponseResult(bool success, string msg = "")
        {
            this.Success = success;
            this.Message = msg;
        }

        /// <summary>
        /// new ResponseResult("Not found") binds here rather than to the object overload, since
        /// string is the closer match, so it yields a failed result.
        /// </summary>
        public ResponseResult(string msg, int? resultCode = null, bool success = false)
        {
            Success = success;
            Message = msg;
            ResultCode = resultCode;
        }

        /// <summary>
        /// 有result
        /// </summary>
        /// <param name="result"></param>
        /// <param name="msg"></param>
        public ResponseResult(object result, string msg = null)
        {
            this.Success = true;
            this.Message = msg;
            this.Result = result;
        }

        /// <summary>
        /// 是否成功
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// 返回结果
        /// </summary>
        public object Result { get; set; }

        /// <summary>
        /// 返回代码
        /// </summary>
        public int? ResultCode { get; set; }

        /// <summary>
        /// 返回消息提示
        /// </summary>
        public string Message { get; set; }
    }

}
