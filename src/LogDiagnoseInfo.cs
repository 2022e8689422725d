namespace PRIDENO.Log
{
    /// <summary>
    /// 日志的诊断相关信息
    /// </summary>
    public struct LogDiagnoseInfo
    {
        /// <summary>
        /// Value type carrying the call site of a log entry; a nullable copy is passed, so callers
        /// that omit it leave Class, Method and LineNumber null.
        /// </summary>
        public LogDiagnoseInfo(string @class, string method, int lineNumber)
        {
            this.Class = @class;
            this.Method = method;
            this.LineNumber = lineNumber;
        }
        /// <summary>
        /// 记录日志的类名
        /// </summary>
        public string Class { get; set; }
        /// <summary>
        /// 记录日志的方法
        /// </summary>
        public string Method { get; set; }
        /// <summary>
        /// 记录日志方法的行号
        /// </summary>
        public int LineNumber { get; set; }
    }
}
