/*
 * Reads the package format on top of BinaryReader. CheckHeader consumes the first four bytes as
 * header text. After that, each Take call reads one entry: a four-byte name length, the name in
 * CurrentEncoding, a four-byte data length, then the data. The string overload of Take decodes
 * that data with the same encoding. CheckHeader must come before the first Take, since the header
 * has no length prefix.
 */
using System;
using System.IO;
using System.Text;
using Melvemex;

namespace Cyvanor
{
    /// <summary>
    /// パッケージを取り出すためのクラスです。
    /// 基本的にはBinaryReaderを継承しています。
    /// </summary>
    public class PackageReader : BinaryReader
    {
        /// <summary>
        /// 現在指定されている文字コードです。
        /// </summary>
        public static Encoding CurrentEncoding = Encoding.UTF8;

        /// <summary>
        /// ファイルの最初にあるヘッダです。"VSPK"等。
        /// </summary>
        public string Header { get; private set; }

        /// <summary>
        /// 引数のストリームから読み取りを行うPackageReaderを初期化する。
        /// </summary>
        /// <param name="stream">ストリーム</param>
        public PackageReader(Stream stream) : base(stream) { }

        /// <summary>
        /// パッケージヘッダを調べます。
        /// </summary>
        /// <returns>ヘッダ</returns>
        public String CheckHeader()
        {
            // At the end of the stream ReadBytes returns fewer than four bytes, and the header
            // becomes that shorter decoded text, which matches no known header.
            byte[] buf = ReadBytes(4);
            Header = CurrentEncoding.GetString(buf);
            return Header;
        }

        /// <summary>
        /// 文章として章と文章を取ってきます。
        /// </summary>
        /// <param name="name">章ファイル名を出力する変数</param>
        /// <param name="buffer">ファイルの内容を出力する変数</param>
        /// <returns>読み込めたか？</returns>
        public bool Take(out string name, out string buffer)
        {
            name = null;
            buffer = null;
            byte[] bytes;
            if (!Take(out name, out bytes)) return false;
            buffer = CurrentEncoding.GetString(bytes);
            return true;
        }

        /// <summary>
        /// 一組のファイル名とファイル内容をStreamから取り出します。
        /// </summary>
        /// <param name="name">ファイル名を出力する変数</param>
        /// <param name="buffer">ファイルの内容を出力する変数</param>
        /// <returns>情報が取れたかどうか</returns>
        public bool Take(out string name, out byte[] buffer)
        {
            name = null;
            buffer = null;

            try {
                int stringSize, dataSize;
                byte[] bytes = ReadBytes(4);
                // An empty or short read means no entry remains; this is the normal end of a
                // package.
                if (bytes == null || bytes.Length < 4) return false;
                stringSize = BitConverter.ToInt32(bytes, 0);
                bytes = ReadBytes(stringSize);
                name = CurrentEncoding.GetString(bytes);
                bytes = ReadBytes(4);
                dataSize = BitConverter.ToInt32(bytes, 0);
                // ReadBytes stops at the end of the stream, so a truncated payload comes back
                // shorter than dataSize while Take still returns true.
                buffer = ReadBytes(dataSize);
                return true;
            }
            catch (EndOfStreamException) {
                return false;
            }
            catch (Exception ex) {
                // Other failures are logged and reported as false, for example a negative length
                // in corrupt data, which makes ReadBytes throw.
                Log.Singleton().Error = "PackageReader.Take(): " + ex.Message + "@ " + ex.StackTrace;
                return false;
            }
        }
    }

}
