/*
 * Lists the video files of one chosen folder in a grid and converts them on a background thread.
 * Picking a folder fills one row per video and enables the start button. Starting copies the rows
 * into TranscodeInfo items that carry this form, so the worker reports back only through SetText
 * and the Set*Button methods, which marshal onto the UI thread. Ending aborts that thread and
 * kills the running conversion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace TeachClient
{
    public class ClientForm : Form
    {
        private log4net.ILog log = LogHelper.GetLogger(typeof(ClientForm));
        /// <summary>
        /// Compared with the lowercased extension in ListFolder, so "LESSON.MP4" is listed too.
        /// </summary>
        private static readonly string[] videoExtensions = { ".mp4", ".avi", ".wmv", ".flv", ".mov", ".mkv", ".mpg", ".rmvb" };
        /// <summary>
        /// Columns by index: 0 number, 1 source path, 2 output path, 3 status; BeginTranscode and
        /// SetText rely on this order.
        /// </summary>
        public DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, ReadOnly = true };
        public Button folderBrowserButton = new Button { Text = "选择文件夹", AutoSize = true };
        public Button beginTranscodeButton = new Button { Text = "开始转码", AutoSize = true, Enabled = false };
        public Button endTranscodeButton = new Button { Text = "结束转码", AutoSize = true, Enabled = false };
        private Thread transcodeThread;

        public ClientForm()
        {
            Text = "一师一课转码工具";
            Width = 900;
            Height = 500;
            foreach (string column in new[] { "序号", "文件名", "输出文件", "状态" })
            {
                grid.Columns.Add(column, column);
            }
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            panel.Controls.AddRange(new Control[] { folderBrowserButton, beginTranscodeButton, endTranscodeButton });
            Controls.Add(grid);
            Controls.Add(panel);
            folderBrowserButton.Click += (s, e) =>
            {
                FolderBrowserDialog dialog = new FolderBrowserDialog();
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    ListFolder(dialog.SelectedPath);
                }
            };
            beginTranscodeButton.Click += (s, e) => BeginTranscode();
            endTranscodeButton.Click += (s, e) => EndTranscode();
        }

        public void ListFolder(string folder)
        {
            // The output extension comes from the value attribute of the profile's VideoFormat
            // node, e.g. "mp4" makes lesson.avi map to output\lesson.mp4.
            string format = new XmlHelper().Read("Profile_Pc512K.xml", "VideoFormat", "value");
            grid.Rows.Clear();
            // Only the folder's own files are read, not subfolders, so results in output are never
            // relisted; sorting the paths keeps the row order stable.
            foreach (string file in Directory.GetFiles(folder).OrderBy(f => f))
            {
                if (videoExtensions.Contains(Path.GetExtension(file).ToLower()))
                {
                    // Rows.Count + 1 is taken before the add, so numbering starts at 1.
                    grid.Rows.Add(grid.Rows.Count + 1, file, Path.Combine(folder, "output", Path.GetFileNameWithoutExtension(file) + "." + format), "");
                }
            }
            // Only the start button follows the listing; an empty folder leaves it disabled.
            beginTranscodeButton.Enabled = grid.Rows.Count > 0;
            log.Info("选择文件夹" + folder + "，共" + grid.Rows.Count + "个视频文件");
        }

        private void BeginTranscode()
        {
            // Rows are read here on the UI thread; the worker gets only this list and each row's
            // index to write back to.
            List<TranscodeInfo> list = new List<TranscodeInfo>();
            foreach (DataGridViewRow row in grid.Rows)
            {
                list.Add(new TranscodeInfo { SourcefileName = (string)row.Cells[1].Value, OutPutPath = (string)row.Cells[2].Value, Row = row.Index, ClientForm = this });
            }
            SetFolderBrowserButton(false);
            SetBeginTranscodeButton(false);
            SetEndTranscodeButton(true);
            // Background, so an unfinished conversion does not keep the process alive after the
            // form closes.
            transcodeThread = new Thread(new TranscodeOperate().transprogress) { IsBackground = true };
            transcodeThread.Start(list);
        }

        private void EndTranscode()
        {
            log.Info("结束转码");
            // The end button is enabled only by BeginTranscode, so the thread exists whenever this
            // runs from a click.
            transcodeThread.Abort();
            TransVideo.Stop();
            SetFolderBrowserButton(true);
            SetBeginTranscodeButton(false);
            SetEndTranscodeButton(false);
        }

        /// <summary>
        /// Calls from the worker are posted with BeginInvoke and return before the control changes;
        /// calls on the UI thread run at once. Posting needs the window handle, so the form must be
        /// shown first.
        /// </summary>
        private void OnUiThread(Action action)
        {
            if (InvokeRequired)
            {
                BeginInvoke(action);
            }
            else
            {
                action();
            }
        }

        public void SetText(int row, int col, string text)
        {
            OnUiThread(() => grid.Rows[row].Cells[col].Value = text);
        }

        public void SetBeginTranscodeButton(bool enabled)
        {
            OnUiThread(() => beginTranscodeButton.Enabled = enabled);
        }

        public void SetFolderBrowserButton(bool enabled)
        {
            OnUiThread(() => folderBrowserButton.Enabled = enabled);
        }

        public void SetEndTranscodeButton(bool enabled)
        {
            OnUiThread(() => endTranscodeButton.Enabled = enabled);
        }
    }
}
