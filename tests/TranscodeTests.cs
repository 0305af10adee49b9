/*
 * End-to-end tests of the form against real ffmpeg: generated clips are listed, converted and
 * stopped, then checked through the grid, the buttons and ffprobe, plus one check of
 * XmlHelper.Read.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TeachClient.Tests
{
    public class TranscodeTests
    {
        private static string Video(string folder, string name, int seconds)
        {
            string path = Path.Combine(folder, name);
            // lavfi's testsrc makes a synthetic clip of the given length; the container follows
            // the file name's extension.
            Helpers.Run("ffmpeg", "-nostdin -loglevel error -f lavfi -i testsrc=duration=" + seconds + ":size=320x240:rate=25 " + path);
            return path;
        }

        private static ClientForm ShowForm(string folder)
        {
            ClientForm form = new ClientForm();
            // Showing the form creates the window handle that its BeginInvoke calls need.
            form.Show();
            form.ListFolder(folder);
            return form;
        }

        private static void AssertButtonsResetAndClose(ClientForm form)
        {
            Assert.True(form.folderBrowserButton.Enabled);
            Assert.False(form.beginTranscodeButton.Enabled);
            Assert.False(form.endTranscodeButton.Enabled);
            form.Close();
        }

        [Fact]
        public void BeginTranscodesEachRowAndMarksFailures()
        {
            string folder = Helpers.NewFolder();
            Video(folder, "a.mp4", 2);
            Video(folder, "b.avi", 3);
            // Rows sort as a, b, c, d: two real clips, c.mp4 holding text that ffmpeg cannot read,
            // and d.wmv, which is listed and then deleted so its source is missing when the run
            // starts.
            File.WriteAllText(Path.Combine(folder, "c.mp4"), "不是视频");
            File.WriteAllText(Path.Combine(folder, "d.wmv"), "");
            ClientForm form = ShowForm(folder);
            File.Delete(Path.Combine(folder, "d.wmv"));

            form.beginTranscodeButton.PerformClick();
            Assert.False(form.folderBrowserButton.Enabled);
            Assert.True(form.endTranscodeButton.Enabled);
            // The run counts as finished once the folder button is enabled again; the wait gives
            // up after 60 seconds.
            Helpers.WaitFor(() => form.folderBrowserButton.Enabled, 60);

            Assert.Equal(new[] { "转码成功", "转码成功", "转码失败", "转码失败" }, form.grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[3].Value));
            // A duration of 3.000000 seconds shows that b.avi was converted in full to the
            // profile's mp4 format.
            Assert.Equal("3.000000", Helpers.Run("ffprobe", "-v error -show_entries format=duration -of csv=p=0 " + Path.Combine(folder, "output", "b.mp4")));
            AssertButtonsResetAndClose(form);
        }

        [Fact]
        public void EndStopsTheRunningConversion()
        {
            string folder = Helpers.NewFolder();
            // 120 seconds keeps ffmpeg busy long enough to be stopped midway.
            Video(folder, "long.avi", 120);
            ClientForm form = ShowForm(folder);
            form.beginTranscodeButton.PerformClick();
            Helpers.WaitFor(() => Process.GetProcessesByName("ffmpeg").Length > 0, 10);

            form.endTranscodeButton.PerformClick();
            // The condition is never true, so this just pumps messages for 2 seconds while the
            // kill and the button updates land.
            Helpers.WaitFor(() => false, 2);

            // Counts every ffmpeg process on the machine, not only the one this test started.
            Assert.Empty(Process.GetProcessesByName("ffmpeg"));
            Assert.NotEqual("转码成功", form.grid.Rows[0].Cells[3].Value);
            AssertButtonsResetAndClose(form);
        }

        [Fact]
        public void FolderListsOnlyVideosWithTheProfileFormat()
        {
            string folder = Helpers.NewFolder();
            Video(folder, "lesson.avi", 1);
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "");
            ClientForm form = ShowForm(folder);
            // notes.txt is skipped because .txt is not a video extension.
            Assert.Equal(1, form.grid.Rows.Count);
            Assert.Equal(Path.Combine(folder, "output", "lesson.mp4"), form.grid.Rows[0].Cells[2].Value);
            Assert.True(form.beginTranscodeButton.Enabled);

            File.Delete(Path.Combine(folder, "lesson.avi"));
            // Listing again clears the grid instead of appending.
            form.ListFolder(folder);
            Assert.Equal(0, form.grid.Rows.Count);
            Assert.False(form.beginTranscodeButton.Enabled);
            form.Close();
        }

        [Fact]
        public void XmlReadTakesPathNodeAndAttribute()
        {
            string path = Path.Combine(Helpers.NewFolder(), "profile.xml");
            File.WriteAllText(path, "<Profile><VideoFormat value=\"mp4\" /><Width value=\"640\" /></Profile>");
            Assert.Equal("640", new XmlHelper().Read(path, "Width", "value"));
            // A missing file reads as an empty string.
            Assert.Equal("", new XmlHelper().Read(path + ".missing", "Width", "value"));
        }
    }
}
