using System;
using System.ComponentModel;

namespace PRIDENO.Log
{
    /// <summary>
    /// 日志
    /// </summary>
    public class LogInfo
    {
        /// <summary>
        /// LogTime defaults to the local clock at construction; HighFrequencyLog reuses this value
        /// as the cache timestamp.
        /// </summary>
        public LogInfo()
        {
            LogTime = DateTime.Now;
        }

        /// <summary>
        /// 主题思路 用于客户端能区分客户端日志还是界面库日志还是解码库日志
        /// </summary>
        public string Topic { get; set; }

        /// <summary>
        /// 日志模块   
        /// 界面库日志为日志类所在程序集名称
        /// 客户端日志为关键业务的模块名称 例如:登录
        /// 客户端一些诊断日志为执行该日志的程序集名称
        /// </summary>
        public string Module { get; set; }

        /// <summary>
        /// 类名
        /// </summary>
        public string Class { get; set; }

        /// <summary>
        /// 方法名称
        /// </summary>
        public string Method { get; set; }

        /// <summary>
        /// 行号
        /// </summary>
        public string LineNumber { get; set; }

        /// <summary>
        /// 日志时间
        /// </summary>
        public DateTime LogTime { get; set; }

        /// <summary>
        /// 严重级别
        /// </summary>
        public LogLevel Level { get; set; }

        /// <summary>
        /// 日志信息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 调用堆栈
        /// </summary>
        public string StackTrace { get; set; }

        /// <summary>
        /// 日志写入者 客户端 信令 解码库 隔离进程
        /// </summary>
        public LogWriter Writer { get; set; }
    }

    /// <summary>
    /// 日志写入者 客户端 信令 解码库 隔离进程
    /// </summary>
    public enum LogWriter
    {
        /// <summary>
        /// 客户端
        /// </summary>
        [Description("客户端")]
        Client,
        /// <summary>
        /// 信令网络库
        /// </summary>
        [Description("信令网络库")]
        XinLing,
        /// <summary>
        /// 解码库
        /// </summary>
        [Description("解码库")]
        DecodingLibrary,
        /// <summary>
        /// 隔离进程
        /// </summary>
        [Description("隔离进程")]
        Isolation
    }

    /// <summary>
    /// Declaration order matters: Query parses the stored Level text back by name, and ToNLogLevel
    /// maps each member one to one.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// 记录执行流程 只在开发调试阶段使用
        /// </summary>
        Trace,
        /// <summary>
        /// 记录诊断过程中动态变化的变量或内容 可在发布版和开发排查时进行强化级别
        /// </summary>
        Debug,
        /// <summary>
        /// 记录程序主流程或者用户常用操作
        ///  只有开发调试阶段使用
        /// </summary>
        Info,
        /// <summary>
        /// 用于提示警告性质的日志 非预期而可恢复 发布版使用 
        /// 发布版客户遇到警告性提示后 能自恢复 则开发人员不要把警告当异常修复
        /// </summary>
        Warn,
        /// <summary>
        /// 用于错误性日志 预期而可恢复 发布版使用
        /// 日志中错误提示可在界面展现 并指导用户操作/修复
        /// </summary>
        Error,
        /// <summary>
        /// 致命错误 发布版使用
        /// 异常退出 捕获到异常的顶层调用
        /// </summary>
        Fatal
    }
}
