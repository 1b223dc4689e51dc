/*
 * Process-wide log that keeps info and error messages in two queues, each locked on itself.
 * Reading Info drains its queue, which holds only the newest LOG_LIMIT entries. Reading Error
 * leaves the errors in place, and every error is also copied into the info queue.
 */
using System;
using System.Collections.Generic;

namespace Melvemex
{
    /// <summary>
    /// ロガーです。
    /// ロギングが追加、取り出されたときはDump.Log()を呼び出してください。
    /// </summary>
    public class Log
    {
        /// <summary>
        /// With 32, the 33rd info message pushes out the oldest one.
        /// </summary>
        private int LOG_LIMIT = 32;
        private Queue<string> _Infos = new Queue<string>();
        private Queue<string> _Errors = new Queue<string>();

        private Log() { }

        private static Log _Instance = null;

        /// <summary>
        /// シングルトン
        /// </summary>
        public static Log Singleton()
        {
            if (_Instance == null) _Instance = new Log();
            return _Instance;
        }

        /// <summary>
        /// ログに記録した情報を追加／取り出す。
        /// ゲッターもしくはセッターを呼び出した場合はDump.Log()を必ず呼び出して
        /// ください。
        /// </summary>
        public string Info
        {
            get
            {
                lock (_Infos) {
                    // Each entry already ends in Environment.NewLine, and the "\n" separator is
                    // added between entries on top of that.
                    string txt = String.Join("\n", _Infos.ToArray());
                    _Infos.Clear();
                    return txt;
                }
            }
            set
            {
                lock (_Infos) {
                    // Null or empty text is dropped here only; the Error setter still records it
                    // in the error queue.
                    if (String.IsNullOrEmpty(value)) return;
                    _Infos.Enqueue(value + Environment.NewLine);
                    while (_Infos.Count > LOG_LIMIT) _Infos.Dequeue();
                }
            }
        }

        /// <summary>
        /// エラー情報を記録する。
        /// </summary>
        public string Error
        {
            get
            {
                lock (_Errors) {
                    string txt = String.Join("\n", _Errors.ToArray());
                    return txt;
                }
            }
            set
            {
                lock (_Errors) {
                    _Errors.Enqueue(value + Environment.NewLine);
                    // Called while the _Errors lock is held, so this path takes _Errors first and
                    // then _Infos.
                    Info = value;
                }
            }
        }

    }

}
