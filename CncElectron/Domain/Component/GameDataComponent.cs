/*
 * Uploads saved game data in the background and retries it until the server accepts it. The first
 * Initialize call builds the single instance, whose constructor starts an endless polling loop
 * and, on another task, scans the user-data and game-config folders, queueing each subdirectory as
 * a DataQueueInfo. Every five seconds the loop takes at most one entry and sends its two files
 * through GameApiComponent. It deletes the directory when the upload succeeds and puts the entry
 * back at the end of the queue when it fails. A lock guards the queue, and the _canDequeue flag
 * keeps uploads one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ClientCore;

namespace CncElectron.Domain.Component
{
    public class GameDataComponent
    {
        #region 单例模式
        /// <summary>
        /// Holds the single instance once Initialize has built it.
        /// </summary>
        private static GameDataComponent _instance;
        /// <summary>
        /// The first call constructs the instance and so starts the background work; later calls
        /// return the same object.
        /// </summary>
        public static GameDataComponent Initialize()
        {
            if (_instance == null)
            {
                _instance = new GameDataComponent();
                return _instance;
            }
            return _instance;
        }

        #endregion
        /// <summary>
        /// 游戏数据上传队列
        /// </summary>
        private Queue<DataQueueInfo> ProcessDataQueue = new Queue<DataQueueInfo>();
        /// <summary>
        /// 是否能出队
        /// </summary>
        private bool _canDequeue = true;
        /// <summary>
        /// Guards ProcessDataQueue for both the polling loop and EnqueueTask, including the
        /// duplicate check.
        /// </summary>
        private readonly object _locker = new Object();//线程锁
        private GameDataComponent()
        {
            // Start never returns, so it occupies one thread-pool thread for the life of the
            // process.
            Task.Run(Start);
            // The folder scan runs next to the loop; entries it adds are picked up on a later
            // tick.
            Task.Run(() =>
            {
                LoadData(ProgramConstants.UserGameDataFilesPath, false);
                LoadData(ProgramConstants.GameConfigDataFilesPath, true);
            });
        }

        private void LoadData(string path,bool gameConfig)
        {
            // Directory.GetDirectories throws if the path does not exist; no catch is here, so
            // that ends this task and a later LoadData call in it is not reached.
            var directories = Directory.GetDirectories(path);
            if (directories.Length == 0)
            {
                return;
            }
            foreach (var dataDirectory in directories)
            {
                LoggerHelp.Debug("找到数据文件夹:" + dataDirectory);
                // A new DataQueueInfo is built for each directory, and EnqueueTask compares by
                // reference, so its duplicate check only matches the same object.
                EnqueueTask(new DataQueueInfo()
                {
                    DataDirectory = dataDirectory,
                    GameConfig = gameConfig
                });
            }
        }
        private void Start()
        {
            while (true)
            {
                try
                {
                    // _canDequeue lets only one upload run at a time. It is cleared here and set
                    // back in UploadGameData's finally block. The queue is read under _locker, as
                    // EnqueueTask writes it; the upload runs outside the lock.
                    DataQueueInfo dataQueueInfo = null;
                    lock (_locker)
                    {
                        if (ProcessDataQueue.Count > 0 && _canDequeue)
                        {
                            _canDequeue = false;
                            dataQueueInfo = ProcessDataQueue.Dequeue();
                        }
                    }
                    if (dataQueueInfo != null)
                    {
                        UploadGameData(dataQueueInfo);
                    }
                }
                catch (Exception ex)
                {
                    LoggerHelp.Debug($"上传游戏数据错误：{ex}");
                    _canDequeue = true;
                }
                // The five-second pause follows every pass, whether or not anything was uploaded.
                Thread.Sleep(5000);
            }
        }

        private void UploadGameData(DataQueueInfo dataQueueInfo)
        {
            try
            {
                var dataDirectory = dataQueueInfo.DataDirectory;
                // The directory may be gone since it was queued; the entry is then dropped and not
                // re-queued.
                if (!Directory.Exists(dataDirectory))
                {
                    return;
                }

                // Only a directory holding exactly two files is uploaded; any other count leaves
                // it on disk without re-queuing it.
                var fileLists = Directory.GetFiles(dataDirectory);
                string gameDataPath = "";
                string playerDataPath = "";
                //上传数据
                if (fileLists != null && fileLists.Length == 2)
                {
                    List<string> list = new List<string>(fileLists);
                    //是否是游戏配置
                    var isGameConfig = dataQueueInfo.GameConfig;
                    // Files are matched by substring of the full path: a config directory needs
                    // one ending in playerc.dmp and one with .zip, a data directory one with
                    // player.dmp and one with stats.dmp; Find gives null when nothing matches.
                    playerDataPath = isGameConfig ? list.Find((string a) => a.Contains("playerc.dmp")) : list.Find((string a) => a.Contains("player.dmp"));
                    gameDataPath = isGameConfig ? list.Find((string a) => a.Contains(".zip")) : list.Find((string a) => a.Contains("stats.dmp"));
                    if (string.IsNullOrEmpty(gameDataPath) || string.IsNullOrEmpty(playerDataPath))
                    {
                        return;
                    }
                    LoggerHelp.Debug("开始上传任务,gameDataPath：" + gameDataPath + ",playerDataPath：" + playerDataPath);
                    var isSuccess = false;
                    if (isGameConfig)
                    {
                        var result = GameApiComponent.UploadGameConfig(gameDataPath, playerDataPath);
                        isSuccess = result.Success;
                    }
                    else
                    {
                        var result = GameApiComponent.UploadGameData(gameDataPath, playerDataPath);
                        // A data upload counts only if the response succeeded and its Data reports
                        // Status; a config upload needs Success alone.
                        isSuccess = result.Success && result.Data != null && result.Data.Status;
                    }
                    if (isSuccess)
                    {
                        //删掉已上传的数据目录
                        Directory.Delete(dataDirectory, true);
                    }
                    else
                    {
                        //上次失败则重新入队上传
                        EnqueueTask(dataQueueInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerHelp.Debug($"上传任务异常：{ex}");
            }
            finally
            {
                // Runs on every exit path, early returns included, so the loop can take the next
                // entry.
                _canDequeue = true;
            }
        }

        /// <summary>
        /// 添加任务到队列
        /// </summary>
        /// <param name="dataQueueInfo"></param>
        public void EnqueueTask(DataQueueInfo dataQueueInfo)
        {
            lock (_locker)//队列添加数据线程锁
            {
                // Contains uses reference equality, since DataQueueInfo does not override Equals.
                if (ProcessDataQueue.Contains(dataQueueInfo))
                {
                    return;
                }
                ProcessDataQueue.Enqueue(dataQueueInfo);
            }
        }
    }

    /// <summary>
    /// One pending upload: the directory holding its files and whether it is a game-config upload
    /// or a match-data upload.
    /// </summary>
    public class DataQueueInfo
    {
        public bool GameConfig { get; set; }
        public string DataDirectory { get; set; }
    }
}
