/*
 * Runs a list of transcode jobs one after another, then polls TransVideo about once a second and
 * writes progress or the final outcome into column 3 of each job's row on its ClientForm. After
 * the last job, it resets the form's buttons through the first job's ClientForm.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading;

namespace TeachClient
{
    public class TranscodeOperate
    {
        private log4net.ILog log = LogHelper.GetLogger(typeof(TranscodeOperate));

        /// <summary>
        /// obj must be a List&lt;TranscodeInfo&gt;; a different type makes the cast below throw.
        /// </summary>
        public void transprogress(Object obj)
        {
            log.Info("开始转码线程！");
            List<TranscodeInfo> transcodeList = (List<TranscodeInfo>)obj;
            // An empty list returns here, which keeps transcodeList[0] below in range, but it also
            // leaves the buttons unchanged.
            if (transcodeList.Count <= 0)
            {
                return;
            }
            int row;
            int result;
            int pos = 0;
            int state = 0;
            foreach (TranscodeInfo transcodeInfo in transcodeList)
            {
                row = transcodeInfo.Row;
                result = TransVideo.Transcode(transcodeInfo.SourcefileName, transcodeInfo.OutPutPath, transcodeInfo.Row);
                // Exits only when GetState reports state 1, Transcode returned -1, or polling
                // throws; otherwise pos is shown as a percentage, e.g. 42 becomes "42%".
                while (true)
                {
                    try
                    {
                        TransVideo.GetState(ref pos, ref state);
                        if (state == 1)
                        {
                            transcodeInfo.ClientForm.SetText(row, 3, "转码成功");
                            transcodeInfo.ClientForm.SetBeginTranscodeButton(false);
                            break;
                        }
                        else if (result == -1)
                        {
                            transcodeInfo.ClientForm.SetText(row, 3, "转码失败");
                            transcodeInfo.ClientForm.SetBeginTranscodeButton(false);
                            break;
                        }
                        else
                        {
                            transcodeInfo.ClientForm.SetText(row, 3, pos + "%");
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("转码过程发生错误！", ex);
                        transcodeInfo.ClientForm.SetText(row, 3, "转码失败");
                        break;
                    }
                    Thread.Sleep(1000);
                }
                Thread.Sleep(1000);
            }
            // These button states are set once, after every job has finished.
            transcodeList[0].ClientForm.SetFolderBrowserButton(true);
            transcodeList[0].ClientForm.SetBeginTranscodeButton(false);
            transcodeList[0].ClientForm.SetEndTranscodeButton(false);
            log.Info("转码线程已完成！");
        }
    }
}
