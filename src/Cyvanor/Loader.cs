/*
 * Reads and writes story packages made of a four-byte header followed by length-prefixed
 * name/content entries. The first entry holds the story as JSON or XML text, and every later entry
 * becomes a Resource. The path and byte-array TryLoad overloads only open a stream and hand it to
 * TryLoad(Stream). That method reads the header with PackageReader and, for a cipher package,
 * decodes the remainder and loads the result again; otherwise it parses the index and collects
 * resources into Story. SaveVs4j writes the JSON layout to a file, and SaveVs4c builds it in
 * memory and hands the bytes to CipherLoader.Encode. Failures go to Log.Error and surface as a
 * null result.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Melvemex;
using Util;

namespace Cyvanor
{
    /// <summary>
    /// ゲームデータを読み込みます。
    /// </summary>
    public class Loader
    {
        /// <summary>
        /// データフォーマットの種類です。
        /// </summary>
        public enum HeaderType { NONE, JSON, XML };

        /// <summary>
        /// ファイルのタイプです。
        /// </summary>
        public HeaderType Header { get; private set; }

        /// <summary>
        /// 読み込んだVStoryです。
        /// </summary>
        public VStory4 Story { get; private set; }

        // パッケージのヘッダとトップノードを定義します。
        /// <summary>
        /// Headers must be exactly four characters, because PackageWriter.PushHeader writes four
        /// bytes and PackageReader.CheckHeader reads four.
        /// </summary>
        public const string HEADER_JSON = "VS4J";
        /// <summary>
        /// Name of the index entry that both save methods write first; the reader never checks it
        /// and takes whatever the first entry is as the index.
        /// </summary>
        public const string INDEX_JSON = "index.json";
        public const string HEADER_XML = "VS4X";
        public const string INDEX_XML = "index.xml";

        public Loader() { }

        /// <summary>
        /// VStoryを指定して初期化します。
        /// </summary>
        /// <param name="story">ゲーム</param>
        public Loader(VStory4 story)
        {
            // Lets SaveVs4j and SaveVs4c write a story that was not loaded through this instance.
            this.Story = story;
        }

        /// <summary>
        /// ファイルを読み込みます。
        /// </summary>
        /// <param name="path">パス</param>
        /// <returns>ゲームの情報</returns>
        public VStory4 TryLoad(string path)
        {
            FileStream source = null;
            try {
                // Opened read-only; a missing or locked file throws here, is logged by the catch,
                // and gives null.
                source = new FileStream(path, FileMode.Open, FileAccess.Read);
                return TryLoad(source);
            }
            catch (Exception ex) {
                Log.Singleton().Error = ex.Message;
                return null;
            }
            finally {
                // Runs whether TryLoad(Stream) returned a story, returned null or threw, so the
                // file handle is always released.
                if (source != null) source.Close();
            }
        }

        /// <summary>
        /// バイナリデータからパッケージ展開します。
        /// </summary>
        /// <param name="bytes">データバイト列</param>
        /// <returns>ゲームの情報</returns>
        public VStory4 TryLoad(byte[] bytes)
        {
            MemoryStream source = null;
            try {
                // This overload also receives the decoded payload of a cipher package, so that
                // inner package goes through the same header check as a file.
                source = new MemoryStream(bytes);
                return TryLoad(source);
            }
            catch (Exception ex) {
                Log.Singleton().Error = ex.Message;
                return null;
            }
            finally {
                if (source != null) source.Close();
            }
        }

        /// <summary>
        /// ストリームからパッケージ展開します。
        /// </summary>
        /// <param name="stream">読み込み元のストリーム</param>
        /// <returns>ゲームの情報</returns>
        public VStory4 TryLoad(Stream stream)
        {
            // Cleared first so that a failed load leaves Story null rather than holding the
            // previously loaded story.
            Story = null;
            PackageReader reader = null;
            try {
                reader = new PackageReader(stream);
                // ヘッダを確認します。
                reader.CheckHeader();
                // The four header bytes are already consumed, so only the rest of the stream is
                // decoded; the decoded bytes are loaded recursively and must begin with a header
                // of their own.
                if (reader.Header == CipherLoader.HEADER) {
                    CipherLoader cipher = new CipherLoader();
                    byte[] buf = cipher.Decode(stream);
                    return TryLoad(buf);
                }
                else if (reader.Header == HEADER_XML) Header = HeaderType.XML;
                else if (reader.Header == HEADER_JSON) Header = HeaderType.JSON;
                else return null;
                // ヘッダに応じてゲーム情報を取り出します。
                string name;
                string content;
                // The first entry is taken as the story index whatever its name; an empty or
                // truncated package stops here.
                if (!reader.Take(out name, out content)) return null;
                if (Header == HeaderType.JSON) {
                    Story = RetrieveJson(content);
                }
                else if (Header == HeaderType.XML) {
                    Story = RetrieveXml(content);
                }
                // A parse failure stops here, before any resource entries are read.
                if (Story == null) return null;
                // 残りのリソースを回収します。
                RetrieveResources(reader);
                return Story;
            }
            catch (Exception ex) {
                Log.Singleton().Error = "Loader.Load(): " + ex.Message + "@" + ex.StackTrace;
                return null;
            }
            finally {
                // Closing a BinaryReader also closes the stream it wraps, so a stream passed in
                // cannot be reused after this call.
                if (reader != null) reader.Close();
            }
        }

        /// <summary>
        /// JSONからVStory4を復元します。
        /// </summary>
        /// <param name="content">JSON文字列</param>
        /// <returns>VStory4</returns>
        private VStory4 RetrieveJson(string content)
        {
            // Only a top-level JSON object is accepted; an array or a scalar fails the cast and
            // gives null.
            Dictionary<string, object> d = MiniJson.Deserialize(content) as Dictionary<string, object>;
            if (d == null) return null;
            return VStory4.Parse(d);
        }

        /// <summary>
        /// XMLからVStory4を復元します。
        /// </summary>
        /// <param name="content">XML文字列</param>
        /// <returns>VStory4</returns>
         private VStory4 RetrieveXml(string content)
        {
            Adapter adapter = new Adapter();
            // Adapter.LoadXml reports failure by returning false, which becomes null here.
            if (adapter.LoadXml(content)) return adapter.Story;
            return null;
        }

        /// <summary>
        /// VS3のdatファイルからストーリーを読み込みます。
        /// </summary>
        /// <param name="path">パス</param>
        /// <returns>ゲーム</returns>
        public VStory4 LoadDat(string path)
        {
            throw new Exception("No implementation !");
        }

        /// <summary>
        /// VS4等の物からVS4jに保存します。
        /// </summary>
        /// <param name="path">保存先のパス</param>
        public void SaveVs4j(string path)
        {
            PackageWriter writer = null;
            try
            {
                // FileMode.Create replaces any existing file at the path.
                writer = new PackageWriter(File.Open(path, FileMode.Create));
                writer.PushHeader(HEADER_JSON);
                // Only what Story.ToHash includes goes into the index; resource bytes follow as
                // separate entries named by Resource.Name, which RetrieveResources reads back.
                string data = MiniJson.Serialize(Story.ToHash());
                writer.Push(INDEX_JSON, data);
                foreach (Resource res in Story.Resources.Values) {
                    writer.Push(res.Name, res.Data);
                }
            }
            catch (Exception ex) {
                // A null Story or a write error ends up here; the caller gets no result either
                // way.
                Log.Singleton().Error = ex.Message;
            }
            finally {
                if (writer != null) writer.Close();
            }
        }

        /// <summary>
        /// VS4等の物からVS4xに保存します。
        /// </summary>
        /// <param name="path">保存先のパス</param>
        public void SaveVs4x(string path)
        {
            throw new Exception("Disable to VS4X");
        }

        /// <summary>
        /// VS4等の物からVS4cに保存します。
        /// </summary>
        /// <param name="path">保存先のパス</param>
        public void SaveVs4c(string path)
        {
            // まずVS4Jのバッファを作ります。
            PackageWriter writer = null;
            MemoryStream memory = null;
            FileStream file = null;
            try
            {
                memory = new MemoryStream();
                // The package is built in memory first because CipherLoader.Encode takes the
                // complete byte array.
                writer = new PackageWriter(memory);
                writer.PushHeader(HEADER_JSON);
                string data = MiniJson.Serialize(Story.ToHash());
                writer.Push(INDEX_JSON, data);
                foreach (Resource res in Story.Resources.Values)
                {
                    writer.Push(res.Name, res.Data);
                }
                // 暗号化に回ります。
                file = File.Open(path, FileMode.Create);
                CipherLoader cipher = new CipherLoader();
                // ToArray hands Encode the whole in-memory package, header included.
                cipher.Encode(file, memory.ToArray());
            }
            catch (Exception ex)
            {
                Log.Singleton().Error = ex.Message;
            }
            finally
            {
                // Closing the writer closes memory as well, and closing an already closed
                // MemoryStream does nothing, so the order of these three closes is harmless.
                if (memory != null) memory.Close();
                if (writer != null) writer.Close();
                if (file != null) file.Close();
            }
        }

        /// <summary>
        /// パッケージ化されているファイルを回収します。
        /// </summary>
        /// <param name="reader">source</param>
        private void RetrieveResources(PackageReader reader)
        {
            // PeekChar returns -1 at the end of the stream, and also on a stream that cannot seek.
            while (reader.PeekChar() >= 0) {
                string name;
                byte[] buf;
                // An unreadable entry ends collection but keeps the resources gathered so far, and
                // the story is still returned.
                if (!reader.Take(out name, out buf)) break;
                if (name == null || buf == null) continue;
                Resource res = new Resource();
                res.Name = name;
                // Example: an entry named "img/bg.png" gets Ext "png"; a name with no extension
                // gets an empty Ext.
                res.Ext = System.IO.Path.GetExtension(res.Name);
                res.Ext = res.Ext.Replace(".", string.Empty);
                res.Data = buf;
                Story.Resources.Add(res.Name, res);
            }

        }
    }

}
