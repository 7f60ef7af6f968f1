/*
 * StorylineManager holds static maps, so all its tests stay in this one class. Pids above 4000000
 * stand for processes that are recorded but never killed; the kill test records only the sleep
 * processes it starts, never the test host.
 */
using System;
using System.Diagnostics;
using Intune.Shared;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Each test uses its own pid range (4000001–4000004, 4000011–4000012, 4000099) so the shared
    /// static maps do not mix their records.
    /// </summary>
    public class StorylineManagerTests
    {
        [Fact]
        public void RecordProcess_ChildJoinsParentStoryline()
        {
            // Pid 4000000 is never recorded, so the parent starts a new storyline; the stranger,
            // with the same unrecorded parent, starts another one.
            var parent = StorylineManager.RecordProcess(4000001, "explorer", "explorer.exe", 4000000);
            var child = StorylineManager.RecordProcess(4000002, "cmd", "cmd.exe", 4000001);
            var grandchild = StorylineManager.RecordProcess(4000003, "powershell", "powershell.exe", 4000002);
            var stranger = StorylineManager.RecordProcess(4000004, "notepad", "notepad.exe", 4000000);

            Assert.StartsWith("STL-", parent.StorylineId);
            // The grandchild's id traces back through two levels to the parent's storyline.
            Assert.Equal(parent.StorylineId, StorylineManager.GetStorylineId(4000003));
            Assert.Equal(parent.ProcessGuid, child.ParentProcessGuid);
            Assert.Equal(child.StorylineId, grandchild.StorylineId);
            Assert.NotEqual(parent.StorylineId, stranger.StorylineId);
        }

        [Fact]
        public void UnknownOrZeroPid_IsNotStored()
        {
            // Pid 0 yields an empty storyline id and is not stored.
            Assert.Equal("", StorylineManager.RecordProcess(0, "idle", "", 0).StorylineId);
            // Pids with no record map to "STL-ROOT-" followed by the pid.
            Assert.Equal("STL-ROOT-0", StorylineManager.GetStorylineId(0));
            Assert.Equal("STL-ROOT-4000099", StorylineManager.GetStorylineId(4000099));
        }

        [Fact]
        public void TouchedFiles_AreMergedIgnoringCase()
        {
            var parent = StorylineManager.RecordProcess(4000011, "a", "a", 0);
            StorylineManager.RecordProcess(4000012, "b", "b", 4000011);
            // Files touched by the child count toward the parent's storyline; the two differently
            // cased paths merge, giving 2 with other.xlsx, and the unrecorded pid 4000099 adds
            // nothing.
            StorylineManager.RecordTouchedFile(4000011, "/data/Report.docx");
            StorylineManager.RecordTouchedFile(4000012, "/data/report.DOCX");
            StorylineManager.RecordTouchedFile(4000012, "/data/other.xlsx");
            StorylineManager.RecordTouchedFile(4000099, "/data/unrecorded.txt");

            Assert.Equal(2, StorylineManager.GetTouchedFilesForStoryline(parent.StorylineId).Count);
        }

        [Fact]
        public void KillStorylineTree_EndsEveryProcessOfTheStoryline()
        {
            // Needs a "sleep" executable on the path; only these two processes are recorded, so
            // nothing else can be killed.
            using var first = Process.Start("sleep", "30");
            using var second = Process.Start("sleep", "30");
            var node = StorylineManager.RecordProcess(first.Id, "sleep", "sleep 30", 0);
            StorylineManager.RecordProcess(second.Id, "sleep", "sleep 30", first.Id);

            var result = StorylineManager.KillStorylineTree(node.StorylineId, "test");

            Assert.True(result.Success);
            Assert.Equal(2, result.TerminatedProcessCount);
            // Waits up to 5 seconds each to confirm both processes really ended.
            Assert.True(first.WaitForExit(5000));
            Assert.True(second.WaitForExit(5000));
            // A blank storyline id reports failure instead of killing anything.
            Assert.False(StorylineManager.KillStorylineTree(" ", "test").Success);
        }

        [Fact]
        public void KillStorylineTree_SparesAPidReusedInAnotherStoryline()
        {
            using var sleeper = Process.Start("sleep", "30");
            var old = StorylineManager.RecordProcess(sleeper.Id, "old", "old", 0);
            // Recording the same pid again moves it into a new storyline.
            var reused = StorylineManager.RecordProcess(sleeper.Id, "sleep", "sleep 30", 0);

            // The old storyline no longer owns the pid, so nothing is killed and the process keeps
            // running.
            Assert.Equal(0, StorylineManager.KillStorylineTree(old.StorylineId, "test").TerminatedProcessCount);
            Assert.False(sleeper.HasExited);
            Assert.Equal(1, StorylineManager.KillStorylineTree(reused.StorylineId, "test").TerminatedProcessCount);
        }
    }
}
