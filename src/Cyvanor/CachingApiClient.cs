/*
 * Downloads URLs over HTTP into files under one root directory and tracks, per cache name, whether
 * that file is Empty, Requesting, Ready or in Error. All callers share the single instance
 * returned by Factory, which also sets the root directory. A request first asks GetStatus, which
 * checks the in-memory table and then the disk. WorkRequest then rechecks and marks the name
 * Requesting under a lock on the table, downloads the whole body, and Save writes the file and
 * marks it Ready. Downloads run on a new thread (RequestAsync) or on the caller's thread
 * (RequestSync), and callers poll GetStatus to learn the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Threading;

namespace Cyvanor
{
    /// <summary>
    /// Cacheを管理しながらネットからデータをDLするクラス。
    /// シングルトンになっているので、インスタンスは直に生成せずに
    /// Factoryメソッドで取得する。
    /// </summary>
    public class CachingApiClient
    {
        /// <summary>ステータステーブル</summary>
        private Dictionary<string, CacheStatus> _StatusTable =
            new Dictionary<string, CacheStatus>();
        /// <summary>Cacheのルートディレクトリ</summary>
        private string _RootDir;
        /// <summary>タイムアウト設定</summary>
        private const int TIMEOUT_MSEC = 15000;

        /// <summary>ログ</summary>
        private Melvemex.Log _Log = Melvemex.Log.Singleton();

        /// <summary>
        /// シングルトンなのでコンストラクタは無効だよ。
        /// </summary>
        private CachingApiClient() { }

        /// <summary>Instance変数をstatic扱いにしたもの</summary>
        private static CachingApiClient _Instance = null;
        /// <summary>
        /// ファクトリメソッド。
        /// このメソッドでインスタンスを取得する。
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        public static CachingApiClient Factory(string dir)
        {
            // Only the first call constructs the instance, and every later call returns the same
            // object, so all callers share one status table and one root directory.
            if (_Instance == null)
            {
                _Instance = new CachingApiClient();
            }
            
            //ディレクトリが指定してあったらディレクトリを上書きする
            if (dir != null)
            {
                // A non-null dir replaces the root for every holder of the instance, so later
                // Save, LoadBytes, GetPath and Delete calls resolve under the new directory;
                // passing null keeps the current one.
                _Instance._RootDir = dir;
            }
            
            return _Instance;
        }

        //
        //公開メソッド
        //

        /// <summary>
        /// キャッシュ状態の文字列化
        /// </summary>
        /// <returns></returns>
        public string PrintStatus()
        {
            string result = string.Empty;
            foreach (var item in _StatusTable)
            {
                // Each entry becomes one line such as "a.json=Ready", and an empty table gives an
                // empty string.
                result += item.Key + "=" + item.Value.ToString() + "\n";
            }

            return result;
        }

        /// <summary>
        /// キャッシュすべてクリア
        /// </summary>
        public void ClearCache()
        {
            try
            {
                // Only files directly in the root are removed; subdirectories made by GetPath and
                // the in-memory status entries are left as they are, and any error is swallowed.
                var files = System.IO.Directory.GetFiles(_RootDir);
                foreach (var file in files)
                {
                    System.IO.File.Delete(file);
                }
            }
            catch
            {
                ;
            }
        }

        /// <summary>
        /// 非同期にネットから情報を取得
        /// </summary>
        /// <param name="url"></param>
        public string RequestAsync(string url)
        {
            // クエリ文字列を削除する
            string path = System.IO.Path.GetFileName(url);
            // Only the last path segment is kept and anything after the first '?' is dropped, so a
            // URL ending in /dir/a.json?v=2 is cached as "a.json"; URLs that differ only in
            // directory or query share one cache name.
            string[] parts = path.Split(new string[] { "?" }, StringSplitOptions.None);
            if ( parts.Length > 1 )
            {
                path = parts[0];
            }
            // The name is returned at once, before the download has finished; pass it to GetStatus
            // to see Ready or Error.
            RequestAsync(url, path);
            return path;
        }

        /// <summary>
        /// 非同期にネットから情報を取得
        /// </summary>
        /// <param name="url"></param>
        /// <param name="name"></param>
        public void RequestAsync(string url, string name)
        {
            // This check runs outside the lock, so two callers can both pass it; WorkRequest
            // repeats it under the lock so that only one of them downloads. An Error status does
            // not block a retry.
            var status = GetStatus(name);
            //リクエスト中もしくはキャッシュがレデイなら何もしない
            if (
                status == CacheStatus.Ready ||
                status == CacheStatus.Requesting
                )
            {
                return;
            }

            //バックグラウンドで取得処理を起動する
            var thread = new Thread(WorkRequest);
            // RequestItem bundles url and name because the thread entry point takes a single
            // object.
            thread.Start(new RequestItem(url, name));
            System.Threading.Thread.Sleep(1);
        }

        
        public string RequestSync(string url)
        {
            // クエリ文字列を削除する
            string path = System.IO.Path.GetFileName(url);
            string[] parts = path.Split(new string[] { "?" }, StringSplitOptions.None);
            if ( parts.Length > 1 )
            {
                path = parts[0];
            }
       
            // Blocks the caller until the download and Save finish or GetResponse gives up after
            // TIMEOUT_MSEC; failures show up only as an Error status for the name.
            RequestSync(url, path);
            return path;
        }

        /// <summary>
        /// 同期し、ネットから情報を取得
        /// </summary>
        /// <param name="url"></param>
        /// <param name="name"></param>
        public void RequestSync(string url, string name)
        {
            var status = GetStatus(name);
            //リクエスト中もしくはキャッシュがレデイなら何もしない
            if (
                status == CacheStatus.Ready ||
                status == CacheStatus.Requesting
                )
            {
                return;
            }

            //  取得処理を実行
            WorkRequest(new RequestItem(url, name));
            System.Threading.Thread.Sleep(1);
        }

        /// <summary>
        /// 実際にネットから情報を取得する処理
        /// </summary>
        /// <param name="item"></param>
        private void WorkRequest(object parameters)
        {
            // The parameter is object so the method can serve as a thread start routine; anything
            // other than a RequestItem is ignored.
            var item = parameters as RequestItem;
            if (item == null)
            {
                return;
            }

            try
            {
                // Checking and then setting Requesting under the table lock makes the claim
                // atomic; GetStatus and SetStatus take the same lock again, which works because
                // Monitor locks are reentrant.
                lock (_StatusTable)
                {
                    //リクエスト中もしくはキャッシュがレデイなら何もしない
                    var status = GetStatus(item.Name);
                    if (
                        status == CacheStatus.Ready ||
                        status == CacheStatus.Requesting
                        )
                    {
                        return;
                    }
                    //ダウンロード中状態にする
                    SetStatus(item.Name, CacheStatus.Requesting);
                }
                _Log.Info = "CachingApiClient.WorkRequest()[start]: url=" + item.Url;

                //tcp接続
                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(item.Url);
                req.Timeout = TIMEOUT_MSEC;
                // The timeout applies to obtaining the response; an HTTP error status makes
                // GetResponse throw, which ends in the catch below.
                WebResponse res = req.GetResponse();
                BinaryReader reader = new BinaryReader(res.GetResponseStream());

                //データ取得
                List<byte> resBodyStack = new List<byte>();
                // Reads 4096-byte chunks until ReadBytes returns an empty array at the end of the
                // stream, so the whole body is held in memory before it is saved.
                while (true)
                {
                    byte[] b = reader.ReadBytes(4096);
                    if (b.Length <= 0)
                    {
                        break;
                    }
                    resBodyStack.AddRange(b);
                }
                reader.Close();
                res.Close();

                //情報が取得できたのでSaveする
                Save(item.Name, resBodyStack.ToArray());
            }
            catch (Exception e)
            {
                //エラー
                SetStatus(item.Name, CacheStatus.Error);
                // Any failure while requesting or reading marks the name Error, so a later
                // RequestAsync or RequestSync for it will try again.
                _Log.Error = "CachingApiClient.WorkRequest()[error]: url=" + item.Url +
                    " err=" + e.Message + " stack=" + e.StackTrace;
            }
        }
        /// <summary>
        /// キャッシュの状態を設定するメソッド
        /// </summary>
        /// <param name="name"></param>
        /// <param name="status"></param>
        private void SetStatus(string name, CacheStatus status)
        {
            lock (_StatusTable)
            {
                // The indexer adds or overwrites, so repeated calls for one name keep a single
                // entry.
                _StatusTable[name] = status;
            }
        }

        /// <summary>
        /// キャッシュの状態を取得するメソッド
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public CacheStatus GetStatus(string name)
        {
            //ロック処理
            lock (_StatusTable)
            {
                //ステータステーブルに同名のキャッシュがあればそれを返す
                if (_StatusTable.ContainsKey(name))
                {
                    // A table entry takes priority over the disk, so a name marked Requesting or
                    // Error keeps that status even if its file exists.
                    return _StatusTable[name];
                }

                //ファイルが存在するか？
                byte[] bytes = LoadBytes(name);
                // A file found on disk is promoted to Ready in the table, so later calls skip the
                // disk check.
                if (bytes != null)
                {
                    //準備完了状態にする
                    _StatusTable[name] = CacheStatus.Ready;
                    return CacheStatus.Ready;
                }

                // Empty is returned but not stored, so the next call checks the disk again.
                return CacheStatus.Empty;
            }
        }


        /// <summary>
        /// 指定の名前でキャッシュを作成する。
        /// </summary>
        /// <param name="name"></param>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public bool Save(string name, byte[] bytes)
        {
            FileStream fs = null;
            BinaryWriter bw = null;
            try
            {
                // FileMode.Create overwrites an existing file, and GetPath first creates any
                // subdirectory in the name, such as "img/".
                fs = System.IO.File.Open(GetPath(name), FileMode.Create);
                bw = new System.IO.BinaryWriter(fs);
                bw.Write(bytes);
                // Ready is set only after the write succeeds; on an exception the status is left
                // as it was and false is returned.
                SetStatus(name, CacheStatus.Ready);
                return true;
            }
            catch (Exception e)
            {
                _Log.Error = "CachingApiClient.Save()[error]: " + e.Message;
                return false;
            }
            finally
            {
                if(bw != null) bw.Close();
                if(fs != null) fs.Close();
            }
        }

        /// <summary>
        /// 指定の名前でキャッシュを作成する。
        /// </summary>
        /// <param name="name"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public bool Save(string name, string content)
		{
			// A null or empty string writes nothing and still reports success, so no file or
			// status is created for it.
			if (string.IsNullOrEmpty(content))
			{
				return true;
			}
			// Text is stored as UTF-8, which is how LoadString decodes it.
			return Save(name, Encoding.UTF8.GetBytes(content));
		}

        /// <summary>
        /// キャッシュを取得する。
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public byte[] LoadBytes(string name)
		{
            try
            {
                //ファイルパス
                var path = GetPath(name);
                // Because the path comes from GetPath, even a lookup creates the name's parent
                // directory.
                if (!System.IO.File.Exists(path))
                {
                    return null;
                }

                return System.IO.File.ReadAllBytes(path);
            }
            catch (Exception e)
            {
				_Log.Error = "CachingApiClient.LoadBytes()[error]: name=" + name + " err=" + e.Message;
                // Read errors are logged and reported the same way as a missing file, as null.
                return null;
            }
		}

        /// <summary>
        /// キャッシュを取得する。
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string LoadString(string name)
		{
			var bytes = LoadBytes(name);
			// Null from LoadBytes passes through; otherwise the bytes are decoded as UTF-8.
			if (bytes == null)
			{
				return null;
			}
			return Encoding.UTF8.GetString(bytes);
		}


        /// <summary>
        /// 指定のファイル名でキャッシュが存在するか？を判別する。
        /// </summary>
        /// <param name="url"></param>
        public bool Exists(string url)
        {
            // Uses only the last segment of url and never consults the status table, so this is a
            // plain file check under the root.
            string path = System.IO.Path.GetFileName(url);
            var fname = System.IO.Path.Combine(_RootDir, path);
            return System.IO.File.Exists(fname);
        }
        /// <summary>
        /// キャッシュとして存在するファイルリストをリストアップする。
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public String[] ListupFiles(string ext)
        {
            // ext is given without the dot, so "png" becomes "*.png"; only the root itself is
            // searched, and full paths are returned.
            return System.IO.Directory.GetFiles(_RootDir, "*." + ext);
        }

        /// <summary>
        /// キャッシュを削除
        /// </summary>
        /// <param name="name"></param>
        public void Delete(string name)
        {
            //ファイルがあったら削除
            var path = System.IO.Path.Combine(_RootDir, name);
            // Unlike GetPath, this creates no directories, and a missing file is simply skipped.
            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }
            // The entry is then stored as Empty rather than removed, so PrintStatus still lists
            // the name.
            _Log.Info = "CachingApiClient.Delete(): name=" + name;
            //テーブルの該当する項目を消す
            SetStatus(name, CacheStatus.Empty);
        }

        /// <summary>
        /// パスを取得。
        /// 物理ファイルが異なるパスを含む場合に、そのディレクトリを作成する。
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetPath(string name)
        {
            // Example: root "/c" with name "img/a.png" gives "/c/img/a.png" and creates "/c/img"
            // if it is missing.
            var path = System.IO.Path.Combine(_RootDir, name);
            var dir = System.IO.Path.GetDirectoryName(path);
            if (!System.IO.Directory.Exists(dir))
            {
                System.IO.Directory.CreateDirectory(dir);
            }
            return path;
        }

        /// <summary>
        /// Requestメソッドに渡すための情報をかためたクラス
        /// </summary>
        private class RequestItem
        {
            public string Name;
            public string Url;

            public RequestItem(string url, string name)
            {
                Url = url;
                Name = name;
            }
        }

        /// <summary>
        /// キャッシュの状態定義
        /// </summary>
        public enum CacheStatus
        {
            /// <summary>何もない</summary>
            Empty,
            /// <summary>取得リクエスト中</summary>
            Requesting,
            /// <summary>使用可能状態</summary>
            Ready,
            /// <summary>エラー状態</summary>
            Error
        }
    }
}
