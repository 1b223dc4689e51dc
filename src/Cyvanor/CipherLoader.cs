/*
 * Reads and writes an encrypted container made of the header bytes, 8 random key bytes, a 32-bit
 * payload length, and then the payload XORed with a repeating filter. The filter is the SHA-1 hash
 * of the shared static seed followed by the key, so Encode and Decode only round-trip when both
 * use the same Seed. Decode returns null when the header does not match or reading fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace Cyvanor
{
    /// <summary>
    /// 暗号付きファイルを読み込んでくるクラス。
    /// </summary>
    public class CipherLoader
    {
        /// <summary>セッドのデフォルト</summary>
        private const string DEFAULT_SEED = "CALBEZO";
		
		/// <summary>セッド</summary>
		private static string _Seed = DEFAULT_SEED;
		
		//ヘッダ定義
		public const string HEADER = "VS4C";
		/// <summary>
		/// Number of random key bytes that Encode writes after the header and Decode reads back.
		/// </summary>
		private const int KEY_LENGTH = 8;

		/// <summary>ログ</summary>
		private Melvemex.Log _Log = Melvemex.Log.Singleton();
		
		/// <summary>
        /// SHA1
        /// </summary>
		private SHA1 _Sha1 = new SHA1CryptoServiceProvider();
		

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public CipherLoader(){}
		
		/// <summary>
		/// セッドを変更する。
		/// 初期化時に１回だけ呼ぶこと。
		/// </summary>
		public static string Seed
		{
			get { return _Seed; }
			set
			{
				// Only the first assignment takes effect, because afterwards _Seed no longer
				// equals the default; the stored seed is the given value plus a fixed suffix.
				if (_Seed == DEFAULT_SEED)
				{
					_Seed = value + "<SEED_SUFFIX>";
				}
			}
		}
		
		
		private byte[] HeaderBytes
        {
            get
            {
                return Encoding.UTF8.GetBytes(HEADER);
            }
        }
		
		/// <summary>
        /// 暗号化されているファイルを読み込んで、バイト列にして返す
        /// </summary>
        /// <param name="stream"></param>
        /// <returns>失敗時はnull</returns>
        public byte[] Decode(Stream stream)
        {
            BinaryReader br = null;
            try
            {
                //先頭から読み込んで、XORを取って復号化する
                stream.Seek(0, SeekOrigin.Begin);
                br = new BinaryReader(stream);
                
                //ヘッダを調べる
                var headerBytes = br.ReadBytes(HEADER.Length);
                var header = Encoding.UTF8.GetString(headerBytes);
                // A wrong seed is not detected here: the header still matches and the XOR just
                // yields different bytes.
                if (HEADER != header)
                {
                    //ヘッダが無い場合は復号化失敗として返す
                    return null;
                }
                
                //キーを作っておく
                var keyBytes = br.ReadBytes(KEY_LENGTH);
                var filterBytes = GenerateHash(keyBytes);
                
                //保存されているバイト数を取得
                var srcLength = br.ReadInt32();
                //読み込み開始
                var srcBytes = br.ReadBytes(srcLength);

                //XOR
                srcBytes = filterXor(srcBytes, filterBytes);

                return srcBytes;
            }
            catch (Exception e)
            {
				_Log.Error = "CipherLoader.Load(): err=" + e.Message + " stack" + e.StackTrace;
                return null;
            }
            finally
            {
                if (br != null) 
				{
					// Closing the BinaryReader also closes the stream that was passed in, whether
					// decoding succeeded or failed.
					br.Close();
	            }
            }
        }
		
		/// <summary>
		/// バイトを暗号化して指定の位置に出力する
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="bytes"></param>
		/// <returns></returns>
		public bool Encode(Stream stream, byte[] bytes)
		{
			BinaryWriter bw = null;
            try
            {
				// The length is the plain byte count of the input; the XOR is later applied to a
				// copy, so the caller's array stays unchanged.
				var srcLength = BitConverter.GetBytes(bytes.Length);
                bw = new BinaryWriter(stream);
				
				//ヘッダ
				bw.Write(HeaderBytes);
                //ランダムなキーバイトを生成しながら
                var keyBytes = GenerateRandom(KEY_LENGTH);
                bw.Write(keyBytes);
                //フィルタを生成
                var filterBytes = GenerateHash(keyBytes);

				//バイト数
				bw.Write(srcLength);
				//XOR
				bytes = filterXor((byte[])bytes.Clone(), filterBytes);
				
                //XORしたデータを出力
                bw.Write(bytes);
                return true;
            }
            catch (Exception e)
            {
                _Log.Error = e.Message;
                return false;
            }
            finally
            {
                // Closing the writer closes the caller's stream as well.
                if (bw != null) bw.Close();
            }
		}
		
		

        //ランダムなバイト配列生成
        private byte[] GenerateRandom(int length)
        {
            var cs = new byte[length];
            // The key comes from a cryptographic RNG, so each Encode call produces a different
            // filter even for the same data.
            var rng = new RNGCryptoServiceProvider();
            rng.GetBytes(cs);
            return cs;
        }
		
		//sha1を取る
		private byte[] GenerateHash(byte[] bytes)
		{
			// The hash input is the UTF-8 seed bytes followed by the key bytes, and SHA-1 returns
			// a 20-byte filter.
			var hashBytes = new List<byte>();
            hashBytes.AddRange(Encoding.UTF8.GetBytes(_Seed));
			hashBytes.AddRange(bytes);
            
            //バイトエンコードされたSHA1を取得
            return _Sha1.ComputeHash(hashBytes.ToArray());
		}
		
        private byte[] filterXor(byte[] bytes, byte[] filter)
		{
            var bytesLen = bytes.Length;
            var filterLen = filter.Length;
            for (int i = 0; i < bytesLen; ++i)
			{
                // The filter repeats: with 20 filter bytes, byte 25 is XORed with filter[5]. The
                // array is changed in place and also returned, and applying the same filter twice
                // restores the input.
                bytes[i] = (byte)(bytes[i] ^ filter[i % filterLen]);
			}
			return bytes;
		}
		
		
    }
}
