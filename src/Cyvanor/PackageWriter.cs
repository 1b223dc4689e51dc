using System;
using System.IO;
using System.Text;

namespace Cyvanor
{
    /// <summary>
    /// パッケージを書きだすクラスです。
    /// </summary>
    public class PackageWriter : BinaryWriter
    {
        /// <summary>
        /// 現在指定されている文字コードです。
        /// </summary>
        public static Encoding CurrentEncoding = Encoding.UTF8;

        /// <summary>
        /// 指定ストリームを書きだし先としてPackageWriterを初期化します。
        /// </summary>
        /// <param name="stream"></param>
        public PackageWriter(Stream stream) : base(stream) { }

        /// <summary>
        /// パッケージヘッダ("VSPK"等)を書き込みます。
        /// </summary>
        /// <param name="header">ヘッダ文字列</param>
        public void PushHeader(string header)
        {
            // The header is cut or zero-padded to exactly four bytes, e.g. "VS4" becomes
            // 'V','S','4',0. A multi-byte character can be cut in the middle.
            byte[] data = CurrentEncoding.GetBytes(header);
            byte[] buf = new byte[4];
            Array.Copy(data, buf, data.Length > 4 ? 4 : data.Length);
            Write(buf);
        }

        /// <summary>
        /// ファイル名とファイル内容を文字列で書き込みます。
        /// </summary>
        /// <param name="name">章ファイル名</param>
        /// <param name="buffer">ファイル内容</param>
        public void Push(string name, string buffer)
        {
            Push(name, CurrentEncoding.GetBytes(buffer));
        }

        /// <summary>
        /// ファイル内容をバイナリで書き込みます。
        /// </summary>
        /// <param name="name">ファイル名</param>
        /// <param name="buffer">ファイル内容</param>
        public void Push(string name, byte[] buffer)
        {
            byte[] nm = CurrentEncoding.GetBytes(name);
            // Each entry is laid out as Int32 name length, name bytes, Int32 data length, data.
            // The lengths count encoded bytes, not characters.
            Write(nm.Length);
            Write(nm);
            Write(buffer.Length);
            Write(buffer);
        }

    }

}
