/*
 * Shows the server's documents (excerpts) and recordings in two tabbed lists, lets the user tick
 * items, and then saves, inserts or deletes them through ClientManager. Loading runs in two steps:
 * GetFileListFromServer asks for documents, ClientManager_ListRespond fills Excerpts and then asks
 * for recordings, and the second reply fills Records and turns the UI back on. A download sends
 * one batch request for text data. In save mode ClientManager_FileDataRespond writes the text
 * files and, for recordings, then fetches each recording's bytes one at a time through
 * recordingQueue and ClientManager_RecordRespond. Server callbacks may run off the UI thread, so
 * every UI change goes through the Dispatcher, and isDownloading controls both closing and the
 * download progress panel.
 */
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using WpsGo.Properties;
using WpsGo.Tools;
using WpsClient;
using WpsCommon;
using ReplyResult = WpsCommon.RepType;

namespace WpsGo
{
    /// <summary>
    /// ListFileWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ListFileWindow : Window
    {
        const string LOG_TAG = "ListFileWindow";
        /// <summary>
        /// Seconds; the constructor uses it as the seconds part of TimeSpan(days, hours, minutes,
        /// seconds), so the interval is 30 seconds.
        /// </summary>
        const int WAIT_TIMEOUT_S = 30;

        /// <summary>
        /// Which stage of the two-step listing the next ListFileRespond reply belongs to: Document
        /// first, then Recording.
        /// </summary>
        ResoueceType requestType;
        /// <summary>
        /// Started when a list or download request is sent and stopped when its reply arrives or
        /// the client disconnects.
        /// </summary>
        readonly DispatcherTimer waitServerTimer;

        /// <summary>
        /// Filled only in insert mode, with the text content of every downloaded item joined with
        /// no separator; the caller reads it after the dialog returns true.
        /// </summary>
        public string InsertText { get; private set; }
        readonly bool isInsertMode;

        /// <summary>
        /// True while a download is in flight. While it is set, closing is cancelled, and
        /// SetDownloadProgress shows its panel only while this is true.
        /// </summary>
        bool isDownloading;
        /// <summary>
        /// Set by the app-wide close event so that an ongoing download does not block closing.
        /// </summary>
        bool forceClose;
        /// <summary>
        /// True while the Recordings tab is selected; download and delete act on selectedRecords
        /// instead of selectedExcerpts.
        /// </summary>
        bool isRecord;

        /// <summary>
        /// Target folder for save mode, chosen in BtnDownload_OnClick; GetSavePath keeps every
        /// written file inside it.
        /// </summary>
        string selectedFolder;

        public ObservableCollection<FileViewModel> Excerpts { get; private set; } = new ObservableCollection<FileViewModel>();
        public ObservableCollection<FileViewModel> Records { get; private set; } = new ObservableCollection<FileViewModel>();

        /// <summary>
        /// Ids of ticked items, kept in sync by the checkbox handlers; a HashSet, so ticking the
        /// same item twice stores it once.
        /// </summary>
        readonly HashSet<string> selectedExcerpts = new HashSet<string>();
        readonly HashSet<string> selectedRecords = new HashSet<string>();

        /// <summary>
        /// Pending recording downloads in request order; the head entry is the one currently
        /// requested, and replies are matched to it by position, not by id.
        /// </summary>
        readonly List<GetRecordRequest> recordingQueue = new List<GetRecordRequest>();

        /// <summary>
        /// While false, the per-item excerpt checkbox handlers return at once, so bulk changes made
        /// by the header handlers do not feed back into the selection set.
        /// </summary>
        bool handleExcerptCheck = true;
        bool handleRecordCheck = true;

        public ListFileWindow(bool insertMode = false)
        {
            InitializeComponent();

            waitServerTimer = new DispatcherTimer();
            // 0 days, 0 hours, 0 minutes, WAIT_TIMEOUT_S seconds.
            waitServerTimer.Interval = new TimeSpan(0, 0, 0, WAIT_TIMEOUT_S);
            waitServerTimer.Tick += WaitServerTimer_Tick;

            // Insert mode reuses the download button to pull text into the caller, and hides
            // deletion.
            if (insertMode)
            {
                btnDelete.Visibility = Visibility.Collapsed;
                btnDownload.Content = Properties.Resources.BtnInsert;
                isInsertMode = true;
            }

            // Subscribed for the window's whole life and removed in ListFileWindow_OnClosing.
            GlobalEvent.OnCloseApp += GlobalEvent_OnCloseApp;
        }

        private void WaitServerTimer_Tick(object sender, EventArgs e)
        {
            // A tick only stops the timer, so the timeout fires at most once per Start.
            waitServerTimer.Stop();
        }

        /// <summary>
        /// Resets every busy state so the window can be used again. It then waits for a reconnect
        /// to reload the lists, since the old lists may be stale.
        /// </summary>
        private void ClientManager_Disconnected(object sender, EventArgs e)
        {
            waitServerTimer.Stop();
            isDownloading = false;
            SetProgressEnable(false);
            SetDownloadProgress(false);
            SetUiEnable(true);
            // Removed first, so that a second disconnect before reconnecting leaves one handler.
            GlobalEvent.OnClientReconnected -= GlobalEvent_OnClientReconnected;
            GlobalEvent.OnClientReconnected += GlobalEvent_OnClientReconnected;
        }

        private void GlobalEvent_OnClientReconnected(object sender, EventArgs e)
        {
            // Removes itself so the reload runs once per reconnect.
            GlobalEvent.OnClientReconnected -= GlobalEvent_OnClientReconnected;
            GetFileListFromServer();
        }

        private void ListFileWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Dispose this EventHandler
            this.Loaded -= ListFileWindow_OnLoaded;
            // Without a connection the window closes before any ClientManager event is subscribed.
            if (!ClientManager.IsConnected)
            {
                ShowErrorMessage(Properties.Resources.MsgPlzConnect, MessageBoxImage.Asterisk);
                this.Close();
            }
            else
            {
                Logger.WriteLog(LOG_TAG, LOG_LEVEL.DEBUG, "ListFileWindow_OnLoaded...");
                // Init. ItemSource and UI
                documentListView.ItemsSource = Excerpts;
                recordListView.ItemsSource = Records;
                // Init. callback events
                ClientManager.ListFileRespond += ClientManager_ListRespond;
                ClientManager.FileDataRespond += ClientManager_FileDataRespond;
                ClientManager.RecordRespond += ClientManager_RecordRespond;
                ClientManager.RecordProgressChanged += ClientManager_RecordProgressChanged;
                ClientManager.Disconnected += ClientManager_Disconnected;

                GetFileListFromServer();

                Logger.WriteLog(LOG_TAG, LOG_LEVEL.DEBUG, "ListFileWindow_OnLoaded...done.");
            }
        }

        private void GetFileListFromServer()
        {
            // Assigned inside the task but not read; the reply comes through
            // ClientManager_ListRespond instead.
            bool getSuccess;

            SetUiEnable(false);
            SetProgressEnable(true);
            // Clears both lists and both selections together, so no selected id can point to an
            // item that is no longer listed.
            Excerpts.Clear();
            Records.Clear();
            checkAllExcerpts.IsChecked = false;
            checkAllRecords.IsChecked = false;
            selectedExcerpts.Clear();
            selectedRecords.Clear();
            // The heartbeat stays off until the Recording stage of ClientManager_ListRespond calls
            // ResumeHeartBeat.
            ClientManager.StopHeartbeat();


            requestType = ResoueceType.Document;
            // Runs on the thread pool so the UI thread is not blocked while the request is sent.
            Task.Run(() => { getSuccess = ClientManager.RequestAll(requestType); });
            waitServerTimer.Start();
        }

        private void BtnRefresh_OnClick(object sender, RoutedEventArgs e)
        {
            if (!ClientManager.IsConnected)
            {
                ShowErrorMessage(Properties.Resources.MsgDisconnected, MessageBoxImage.Asterisk);
                this.Close();
            }
            else
                GetFileListFromServer();
        }

        private void ClientManager_ListRespond(object sender, ListArgs e)
        {
            Logger.WriteLog(LOG_TAG, LOG_LEVEL.DEBUG, $"Got list of {requestType}.");
            // Request for list of records after requested list of texts
            if (requestType == ResoueceType.Document)
            {
                // Sorts the reply's list in place, using the resource type's own comparison.
                e.Resources.Sort();
                foreach (var file in e.Resources)
                {
                    // The foreach variable is a fresh copy on each pass, so each queued action
                    // adds its own file. Items are added on the UI thread at Background priority,
                    // in queue order.
                    Action updateList = () => { Excerpts.Add(new FileViewModel(file)); };
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, updateList);
                    Logger.WriteLog(LOG_TAG, LOG_LEVEL.DEBUG, "Excerpt: " + file.FileName + " " + file.Id);
                }

                // Switching requestType before sending the second request makes the next reply go
                // to the Recording branch.
                requestType = ResoueceType.Recording;
                // Sent on the callback's own thread; its reply comes back into this same handler.
                var getSuccess = ClientManager.RequestAll(requestType);

            }
            // Update list after Records requested
            else if (requestType == ResoueceType.Recording)
            {
                e.Resources.Sort();
                foreach (var file in e.Resources)
                {
                    // Insert mode needs text, so it lists only recordings whose HasTextContnet
                    // flag equals 1.
                    if (isInsertMode && file.HasTextContnet != 1)
                        continue;
                    // Runs on the UI thread after the excerpt actions queued earlier at the same
                    // priority, so Excerpts is already filled when the duplicate check runs.
                    Action updateList = () =>
                    {
                        // existing check if there any possible duplicates
                        if (Excerpts.Any(x => x.Id == file.Id)) return;
                        if (Records.Any(x => x.Id == file.Id)) return;
                        Records.Add(new FileViewModel(file));
                    };
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, updateList);
                    Logger.WriteLog(LOG_TAG, LOG_LEVEL.DEBUG, "Record: " + file.FileName + " " + file.Id);
                }

                // Deactivate progress bar
                SetProgressEnable(false);
                SetUiEnable(true);
                // Queued after the item actions, so the counts it reads are final; an empty list
                // keeps its select-all box disabled.
                Action toggleCheckAll = () =>
                {
                    checkAllExcerpts.IsEnabled = Excerpts.Count > 0;
                    checkAllRecords.IsEnabled = Records.Count > 0;
                };
                Dispatcher.BeginInvoke(DispatcherPriority.Background, toggleCheckAll);
                waitServerTimer.Stop();
                // Turns back on the heartbeat that GetFileListFromServer stopped.
                ClientManager.ResumeHeartBeat();
            }
        }

        private void CheckAllFiles_OnChecked(object sender, RoutedEventArgs e)
        {
            // Each IsChecked change may raise the item checkbox events; the flag makes those
            // handlers return early during the loop.
            handleExcerptCheck = false;
            foreach (var fileVM in Excerpts)
            {
                fileVM.IsChecked = true;
                selectedExcerpts.Add(fileVM.Id);
            }
            handleExcerptCheck = true;
        }

        private void CheckAllFiles_OnUnchecked(object sender, RoutedEventArgs e)
        {
            handleExcerptCheck = false;
            foreach (var fileVM in Excerpts)
            {
                fileVM.IsChecked = false;
            }
            // Emptied in one step rather than one id per item, so every excerpt id is removed.
            selectedExcerpts.Clear();
            handleExcerptCheck = true;
        }

        private void FileCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Ignores events raised by the select-all handlers' loops.
            if (handleExcerptCheck == false) return;
            var cb = sender as CheckBox;
            if (cb != null)
            {
                var vm = cb.DataContext as FileViewModel;
                if (vm != null)
                {
                    selectedExcerpts.Add(vm.Id);
                    // Example: with 3 excerpts, ticking the first two leaves counts 2 and 3 and
                    // the header unchanged; ticking the third gives 3 == 3 and checks the header.
                    if (selectedExcerpts.Count == Excerpts.Count)
                    {
                        // Detached while the header is set, so CheckAllFiles_OnChecked does not
                        // run its loop over every item again.
                        checkAllExcerpts.Checked -= CheckAllFiles_OnChecked;
                        checkAllExcerpts.IsChecked = true;
                        checkAllExcerpts.Checked += CheckAllFiles_OnChecked;
                    }
                }
            }
        }

        private void FileCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (handleExcerptCheck == false) return;
            var cb = sender as CheckBox;
            if (cb != null)
            {
                var vm = cb.DataContext as FileViewModel;
                if (vm != null)
                {
                    selectedExcerpts.Remove(vm.Id);
                    // Any untick drops the selection below the total, so the header is cleared.
                    if (selectedExcerpts.Count < Excerpts.Count)
                    {
                        // Detached so that clearing the header does not run
                        // CheckAllFiles_OnUnchecked, which would untick every other item and empty
                        // the set.
                        checkAllExcerpts.Unchecked -= CheckAllFiles_OnUnchecked;
                        checkAllExcerpts.IsChecked = false;
                        checkAllExcerpts.Unchecked += CheckAllFiles_OnUnchecked;
                    }
                }
            }
        }

        /// <summary>
        /// Same scheme as the excerpt handlers, applied to Records, selectedRecords and
        /// handleRecordCheck.
        /// </summary>
        private void CheckAllRecords_OnChecked(object sender, RoutedEventArgs e)
        {
            handleRecordCheck = false;
            foreach (var fileVM in Records)
            {
                fileVM.IsChecked = true;
                selectedRecords.Add(fileVM.Id);
            }
            handleRecordCheck = true;
        }

        private void CheckAllRecords_OnUnchecked(object sender, RoutedEventArgs e)
        {
            handleRecordCheck = false;
            foreach (var fileVM in Records)
            {
                fileVM.IsChecked = false;
            }
            selectedRecords.Clear();
            handleRecordCheck = true;
        }

        private void RecordCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (handleRecordCheck == false) return;
            var cb = sender as CheckBox;
            if (cb != null)
            {
                var vm = cb.DataContext as FileViewModel;
                if (vm != null)
                {
                    selectedRecords.Add(vm.Id);
                    // When the last record is ticked, the header is checked without re-running
                    // CheckAllRecords_OnChecked.
                    if (selectedRecords.Count == Records.Count)
                    {
                        checkAllRecords.Checked -= CheckAllRecords_OnChecked;
                        checkAllRecords.IsChecked = true;
                        checkAllRecords.Checked += CheckAllRecords_OnChecked;
                    }
                }
            }
        }

        private void RecordCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (handleRecordCheck == false) return;
            var cb = sender as CheckBox;
            if (cb != null)
            {
                var vm = cb.DataContext as FileViewModel;
                if (vm != null)
                {
                    selectedRecords.Remove(vm.Id);
                    // The header is cleared without running CheckAllRecords_OnUnchecked, so the
                    // other ticks stay.
                    if (selectedRecords.Count < Records.Count)
                    {
                        checkAllRecords.Unchecked -= CheckAllRecords_OnUnchecked;
                        checkAllRecords.IsChecked = false;
                        checkAllRecords.Unchecked += CheckAllRecords_OnUnchecked;
                    }
                }
            }
        }

        private void GlobalEvent_OnCloseApp(object sender, EventArgs e)
        {
            // Makes ListFileWindow_OnClosing ignore isDownloading for this close.
            forceClose = true;
            this.Close();
        }

        private void ListFileWindow_OnClosing(object sender, CancelEventArgs e)
        {
            // On app close a running download no longer blocks the close.
            if (forceClose) isDownloading = false;
            if (isDownloading)
            {
                // A user close is refused while a download is in flight; the window can close
                // again once a reply, a failure or a disconnect clears isDownloading.
                e.Cancel = true;
            }
            else
            {
                // Every ClientManager and GlobalEvent subscription is removed here, so a closed
                // window receives no further callbacks.
                waitServerTimer.Stop();
                ClientManager.ListFileRespond -= ClientManager_ListRespond;
                ClientManager.FileDataRespond -= ClientManager_FileDataRespond;
                ClientManager.RecordRespond -= ClientManager_RecordRespond;
                ClientManager.RecordProgressChanged -= ClientManager_RecordProgressChanged;
                ClientManager.Disconnected -= ClientManager_Disconnected;
                GlobalEvent.OnClientReconnected -= GlobalEvent_OnClientReconnected;
                GlobalEvent.OnCloseApp -= GlobalEvent_OnCloseApp;
            }
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        private void BtnDownload_OnClick(object sender, RoutedEventArgs e)
        {
            if (!ClientManager.IsConnected)
            {
                ShowErrorMessage(Properties.Resources.MsgDisconnected, MessageBoxImage.Asterisk);
                this.Close();
            }
            else
            {
                // Checks only the selection of the tab now shown, since isRecord decides what gets
                // downloaded.
                if (!isRecord && selectedExcerpts.Count == 0)
                {
                    ShowErrorMessage(Properties.Resources.MsgPlzSelectItem, MessageBoxImage.Asterisk);
                    return;
                }
                else if (isRecord && selectedRecords.Count == 0)
                {
                    ShowErrorMessage(Properties.Resources.MsgPlzSelectItem, MessageBoxImage.Asterisk);
                    return;
                }

                if (isInsertMode)
                {
                    // Reset so that ClientManager_FileDataRespond starts from an empty result and
                    // appends to it.
                    InsertText = string.Empty;
                }
                else
                {
                    var dialog = new VistaFolderBrowserDialog();
                    dialog.UseDescriptionForTitle = true;
                    dialog.ShowNewFolderButton = true;
                    dialog.Description = Properties.Resources.MsgSelectFolder;
                    // choose folder to save
                    if (dialog.ShowDialog(this) != true)
                        return;
                    selectedFolder = dialog.SelectedPath;
                }

                // Set before the request, so that the progress shows and a quick reply clears it.
                SetUiEnable(false);
                isDownloading = true;
                // The two recording branches send the same request; in save mode the reply handler
                // then goes on to fetch the recording bytes as well.
                if (!isRecord)
                    DownloadFiles(ResoueceType.Document, selectedExcerpts);
                else if (isRecord && isInsertMode)
                    DownloadFiles(ResoueceType.Recording, selectedRecords);
                else // isRecord && saveMode
                {
                    DownloadFiles(ResoueceType.Recording, selectedRecords);
                }

                if (isInsertMode)
                {
                    if (isRecord)
                        MatomoAnalytics.TrackInsetRecord();
                    else
                        MatomoAnalytics.TrackInsetExcerppt();
                }
                else
                {
                    if (isRecord)
                        MatomoAnalytics.TrackDownloadRecord();
                    else
                        MatomoAnalytics.TrackDownloadExcerpt();
                }
            }
        }

        /// <summary>
        /// Sends one batch request with one GetResourceDataRequest per id, shows an indeterminate
        /// bar and starts the timeout. The reply comes back through ClientManager_FileDataRespond.
        /// </summary>
        private void DownloadFiles(ResoueceType type, IEnumerable<string> ids)
        {
            Logger.WriteLog(LOG_TAG, LOG_LEVEL.DEBUG, $"DownloadFiles() type={type}...");
            // Stopped until a reply handler calls ResumeHeartBeat.
            ClientManager.StopHeartbeat();
            SetDownloadProgress(true);
            var requestList = new List<GetResourceDataRequest>();
            foreach (var item in ids)
            {
                requestList.Add(new GetResourceDataRequest
                {
                    Type = type,
                    Id = item
                });
            }
            ClientManager.RequestDownload(requestList);
            waitServerTimer.Start();
            Logger.WriteLog(LOG_TAG, LOG_LEVEL.DEBUG, "DownloadFiles()...sent.");
        }

        /// <summary>
        /// Fetches recording bytes one at a time. It queues every id and requests only the head;
        /// ClientManager_RecordRespond pops the head and requests the next. ids must not be empty,
        /// since First throws on an empty queue.
        /// </summary>
        private void DownloadRecordings(IEnumerable<string> ids)
        {
            // Set again because ClientManager_FileDataRespond cleared it before calling here, and
            // SetDownloadProgress shows nothing while it is false.
            isDownloading = true;
            Logger.WriteLog(LOG_TAG, LOG_LEVEL.DEBUG, "DownloadRecordings()...");
            // Determinate mode; ClientManager_RecordProgressChanged then fills in the percentage,
            // and the hint shows the head record's name.
            SetDownloadProgress(true, false);
            recordingQueue.Clear();
            foreach (var item in ids)
            {
                recordingQueue.Add(new GetRecordRequest { Id = item });
            }
            ClientManager.RequestRecording(recordingQueue.First());
            Logger.WriteLog(LOG_TAG, LOG_LEVEL.DEBUG, "DownloadRecordings()...sent.");
        }

        private void ClientManager_FileDataRespond(object sender, DataArgs e)
        {
            Logger.WriteLog(LOG_TAG, LOG_LEVEL.DEBUG, $"Got file data, result={e.Reply}.");
            // Cleared at once, so every branch below leaves the window closable unless
            // DownloadRecordings sets it again.
            isDownloading = false;
            waitServerTimer.Stop();
            if (e.Reply != ReplyResult.Success)
            {
                ShowErrorMessage(Properties.Resources.MsgDownloadError + "\n" + e.Reply.ToString());
                SetUiEnable(true);
                SetDownloadProgress(false);
                ClientManager.ResumeHeartBeat();
            }
            else if (isInsertMode)
            {
                foreach (var file in e.Resources)
                {
                    // Texts are joined in the order the server returns them, with no separator
                    // between items.
                    if (file is ExcerptData data)
                    {
                        InsertText += data.Content;
                    }
                    else if (file is RecordData recData)
                    {
                        InsertText += recData.Content;
                    }
                }
                // Marshalled because the callback may run off the UI thread; DialogResult can be
                // set only when the window was opened with ShowDialog, and setting it ends that
                // dialog.
                this.Dispatcher.Invoke(() =>
                {
                    this.DialogResult = true;
                    this.Close();
                });
                ClientManager.ResumeHeartBeat();
            }
            else
            {
                // Guards Path.Combine in GetSavePath, which needs a folder.
                if (string.IsNullOrEmpty(selectedFolder))
                    return;
                try
                {
                    // A failure stops the loop at the failing file; files already written stay on
                    // disk, and the flow still goes on below after the error message.
                    foreach (var file in e.Resources)
                    {
                        if (file is ExcerptData data)
                        {
                            var filePath = GetSavePath(data.FileName);
                            // Finds a free name instead of overwriting an existing file.
                            filePath = TryRenameFile(filePath);
                            File.WriteAllText(filePath, data.Content, System.Text.Encoding.UTF8);
                        }
                        else if (file is RecordData recData)
                        {
                            // A recording's text is saved under the recording's name with a .txt
                            // extension, e.g. "talk.wav" becomes "talk.txt".
                            recData.FileName = Path.ChangeExtension(recData.FileName, ".txt");
                            var filePath = GetSavePath(recData.FileName);
                            filePath = TryRenameFile(filePath);
                            File.WriteAllText(filePath, recData.Content, System.Text.Encoding.UTF8);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteLog(LOG_TAG, LOG_LEVEL.ERROR, "Save file data error: " + ex.Message);
                    ShowErrorMessage(Properties.Resources.MsgSaveError + "\n" + ex.Message);
                }
                if (!isRecord)
                {
                    this.SetUiEnable(true);
                    SetDownloadProgress(false);
                    ShowErrorMessage(Properties.Resources.MsgDownloadFinish, MessageBoxImage.Asterisk);
                    ClientManager.ResumeHeartBeat();
                }
                else
                {
                    // In save mode on the Recordings tab, the transcripts are written first and
                    // the recording bytes are then fetched for the same selection.
                    DownloadRecordings(selectedRecords);
                }
            }
        }

        private void ClientManager_RecordProgressChanged(object sender, ProgressArgs e)
        {
            // Progress of the head recording; passing false keeps the bar determinate.
            SetDownloadProgress(true, false, e.Percentage);
        }

        private void ClientManager_RecordRespond(object sender, RecordingArgs e)
        {
            Logger.WriteLog(LOG_TAG, LOG_LEVEL.DEBUG, $"Got record data, result={e.Reply}.");
            // Failure or missing data ends the whole queue; the entries not yet fetched are not
            // requested.
            if (e.Reply != ReplyResult.Success)
            {
                ShowErrorMessage(Properties.Resources.MsgDownloadError + "\n" + e.Reply.ToString());
                isDownloading = false;
                SetUiEnable(true);
                SetDownloadProgress(false);
                ClientManager.ResumeHeartBeat();
            }
            else if (e.Data == null)
            {
                Logger.WriteLog(LOG_TAG, LOG_LEVEL.ERROR, "RecordRespond give null data!");
                ShowErrorMessage(Properties.Resources.MsgDownloadError);
                isDownloading = false;
                SetUiEnable(true);
                SetDownloadProgress(false);
                ClientManager.ResumeHeartBeat();
            }
            else
            {
                try
                {
                    // Replies are matched by position: the head of the queue is the request that
                    // was just answered, since only one is in flight.
                    var id = recordingQueue.First().Id;
                    recordingQueue.RemoveAt(0);

                    // The saved file takes its name from the listed record; First throws if the id
                    // is no longer in Records, and the catch below then ends the download.
                    var name = Records.First(x => x.Id == id).Name;
                    // GetSavePath throws IOException for a name that resolves outside the folder,
                    // which the catch below reports as a save error.
                    name = GetSavePath(name);
                    name = TryRenameFile(name);
                    File.WriteAllBytes(name, e.Data);
                }
                catch (Exception ex)
                {
                    Logger.WriteLog(LOG_TAG, LOG_LEVEL.ERROR, "Save record data error: " + ex.Message);
                    ShowErrorMessage(Properties.Resources.MsgSaveError + "\n" + ex.Message);
                    isDownloading = false;
                    SetUiEnable(true);
                    SetDownloadProgress(false);
                    ClientManager.ResumeHeartBeat();
                    return;
                }
                // Requests the next recording only after this one is written, so at most one
                // recording request is in flight.
                if (recordingQueue.Count > 0)
                {
                    ClientManager.RequestRecording(recordingQueue.First());
                }
                else
                {
                    isDownloading = false;
                    this.SetUiEnable(true);
                    SetDownloadProgress(false);
                    ShowErrorMessage(Properties.Resources.MsgDownloadFinish, MessageBoxImage.Asterisk);
                    ClientManager.ResumeHeartBeat();
                }
            }
        }

        /// <summary>
        /// Keeps only the last part of fileName and throws IOException if the full result is not
        /// inside selectedFolder; callers catch it as a save error.
        /// </summary>
        private string GetSavePath(string fileName)
        {
            // Path.GetFileName removes directory parts, e.g. "..\a.txt" becomes "a.txt"; a bare
            // ".." is left as it is and fails the check below.
            var filePath = Path.Combine(selectedFolder, Path.GetFileName(fileName));
            // The trailing separator stops prefix matches between sibling folders: for folder
            // "C:\out" the prefix is "C:\out\", which "C:\output\a.txt" does not start with.
            var folder = Path.GetFullPath(selectedFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // The check ignores case because Windows paths are not case-sensitive.
            if (!Path.GetFullPath(filePath).StartsWith(folder, StringComparison.OrdinalIgnoreCase))
                throw new IOException("Invalid file name: " + fileName);
            return filePath;
        }

        /// <summary>
        /// Returns filePath unchanged if it is free. Otherwise it tries " (n)" suffixes until a
        /// name is free, continuing from any number the name already ends with.
        /// </summary>
        private static string TryRenameFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                var dirPath = Path.GetDirectoryName(filePath);
                var fileName = Path.GetFileNameWithoutExtension(filePath);
                var fileExt = Path.GetExtension(filePath);
                int index = 1;
                // Example: "report.txt" exists, so index starts at 1 and the first try is "report
                // (2).txt". If "report (2).txt" exists, it matches here, so the base becomes
                // "report" and the next try is "report (3).txt".
                var match = Regex.Match(fileName, @"^(.+) \((\d+)\)$");
                if (match.Success)
                {
                    fileName = match.Groups[1].Value;
                    // A digit run too long for int makes int.Parse throw OverflowException, which
                    // the callers' catch blocks report as a save error.
                    index = int.Parse(match.Groups[2].Value);
                }
                // Increments before building the name, so a plain name's first copy is " (2)"
                // rather than " (1)".
                do
                {
                    index++;
                    var newFileName = $"{fileName} ({index}){fileExt}";
                    filePath = Path.Combine(dirPath, newFileName);
                } while (File.Exists(filePath));
            }
            return filePath;
        }

        private void BtnDelete_OnClick(object sender, RoutedEventArgs e)
        {
            if (!ClientManager.IsConnected)
            {
                ShowErrorMessage(Properties.Resources.MsgDisconnected, MessageBoxImage.Asterisk);
                this.Close();
            }
            else
            {
                // One delete request per selected id of the tab now shown.
                var requests = new List<DeleteResoueceRequest>();
                if (!isRecord)
                {
                    if (selectedExcerpts.Count == 0)
                    {
                        ShowErrorMessage(Properties.Resources.MsgPlzSelectItem, MessageBoxImage.Asterisk);
                        return;
                    }
                    foreach (var item in selectedExcerpts)
                    {
                        requests.Add(new DeleteResoueceRequest { Id = item});
                    }
                }
                else if (isRecord)
                {
                    if (selectedRecords.Count == 0)
                    {
                        ShowErrorMessage(Properties.Resources.MsgPlzSelectItem, MessageBoxImage.Asterisk);
                        return;
                    }
                    foreach (var item in selectedRecords)
                    {
                        requests.Add(new DeleteResoueceRequest { Id = item });
                    }
                }
                else return;

                MessageBoxResult result = MessageBox.Show(this, Properties.Resources.MsgAskDelete,
                    Properties.Resources.TitleMessage, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result != MessageBoxResult.Yes)
                    return;

                // The finish message and the reload below follow right after this call, without
                // waiting for a server reply.
                ClientManager.RequestDelete(requests);

                ShowErrorMessage(Properties.Resources.MsgDeleteFinish, MessageBoxImage.Asterisk);

                // Reloads both lists; this also clears both selections and the select-all boxes.
                GetFileListFromServer();
            }
        }

        /// <summary>
        /// Also used for information messages by passing the Asterisk icon. Off the UI thread,
        /// Invoke blocks the calling thread until the user closes the box.
        /// </summary>
        private void ShowErrorMessage(string message, MessageBoxImage icon = MessageBoxImage.Error)
        {
            Action show = () =>
            {
                MessageBox.Show(this, message, Properties.Resources.TitleMessage, MessageBoxButton.OK, icon);
            };
            if (this.Dispatcher.CheckAccess())
                show();
            else
                this.Dispatcher.Invoke(show);
        }

        private void SetUiEnable(bool isEnabled)
        {
            Action setUI = () =>
            {
                // Cancel is disabled too, so the user cannot close the window through it while
                // busy.
                btnDownload.IsEnabled = btnDelete.IsEnabled = btnCancel.IsEnabled = isEnabled;
            };
            if (this.Dispatcher.CheckAccess())
                setUI();
            else
                this.Dispatcher.Invoke(setUI);
        }

        private void SetProgressEnable(bool isEnabled)
        {
            Action setProg = () =>
            {
                progrsssBar.Visibility = isEnabled ? Visibility.Visible : Visibility.Collapsed;
                // The tabs are locked while a list is loading, so isRecord cannot change mid-load.
                tabControl.IsEnabled = !isEnabled;
            };
            if (this.Dispatcher.CheckAccess())
                setProg();
            else
                this.Dispatcher.Invoke(setProg);
        }

        private void SetDownloadProgress(bool isVisible, bool isIndeterminate = true, int percentage = 0)
        {
            Action setProg = () =>
            {
                // Shows the panel only while isDownloading is true, so callers must set
                // isDownloading before asking to show it.
                if (isDownloading && isVisible)
                {
                    downloadProgressGrid.Visibility = Visibility.Visible;
                    downloadProgrsssBar.IsIndeterminate = isIndeterminate;
                    if (!isIndeterminate)
                    {
                        downloadProgrsssBar.Value = percentage;
                        // Shows the name of the recording at the head of the queue; if the queue
                        // is empty or the id is no longer listed, the hint is null.
                        var id = recordingQueue.FirstOrDefault()?.Id;
                        downloadHint.Content = Records.FirstOrDefault(x => x.Id == id)?.Name;
                    }
                    else
                    {
                        downloadHint.Content = null;
                    }
                }
                else
                {
                    downloadProgressGrid.Visibility = Visibility.Collapsed;
                    downloadHint.Content = null;
                }
            };
            if (this.Dispatcher.CheckAccess())
                setProg();
            else
                this.Dispatcher.Invoke(setProg);
        }

        /// <summary>
        /// Clears the selection of the tab being left, so download and delete never act on ticks
        /// that cannot be seen.
        /// </summary>
        private void TabControl_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tabDocs.IsSelected)
            {
                // Clearing runs only when isRecord disagrees with the selected tab, so a repeated
                // event for the same tab changes nothing.
                if (isRecord)
                {
                    // Unchecking the header runs CheckAllRecords_OnUnchecked, which clears every
                    // item and the set in one step; otherwise each item is unticked on its own.
                    if (checkAllRecords.IsChecked == true)
                        checkAllRecords.IsChecked = false;
                    else
                    {
                        foreach (var rec in this.Records)
                        {
                            rec.IsChecked = false;
                        }
                    }
                }

                // Set last, after the old tab's ticks are cleared, so the download and delete
                // handlers then act on the Documents selection.
                isRecord = false;
            }
            else if (tabRecords.IsSelected)
            {
                if (!isRecord)
                {
                    // Same as the records branch: a checked header is cleared through its
                    // Unchecked handler, otherwise each excerpt is unticked on its own.
                    if (checkAllExcerpts.IsChecked == true)
                        checkAllExcerpts.IsChecked = false;
                    else
                    {
                        foreach (var exc in this.Excerpts)
                        {
                            exc.IsChecked = false;
                        }
                    }
                }

                isRecord = true;
            }
        }
    }
}
