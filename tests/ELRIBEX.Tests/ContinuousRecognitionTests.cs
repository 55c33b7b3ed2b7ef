using ELRIBEX.Components.ContinuousRecognition;
using JadShazamAPI.Components.Enums;
using JadShazamAPI.Components.New.Saves;
using Xunit;

namespace ELRIBEX.Tests
{
    /// <summary>ContinuousRecognitionService's session on this machine, where no audio device is found (the device loop itself needs Windows).</summary>
    public class ContinuousRecognitionTests
    {
        [Fact]
        public async Task Session_TurnsHistorySavingOff_AndARestartKeepsRunning()
        {
            var s = ContinuousRecognitionService.Instance;
            int stopped = 0;
            Action onStop = () => stopped++;
            s.OnStopped += onStop;
            HistorySaver.Instance.AllowSaving = true;
            s.Start(DeviceType.Desktop);
            s.Stop();
            s.Start(DeviceType.Desktop); // the first session's loop must not end this one
            try
            {
                Assert.False(HistorySaver.Instance.AllowSaving);
                await Task.Delay(800);
                Assert.True(s.IsRunning);
                Assert.True(s.IsVolumeLow); // no device counts as silent: no request is made
                Assert.Equal(0, s.RequestsInLastMinute);
            }
            finally
            {
                s.Stop();
                s.OnStopped -= onStop;
            }
            Assert.True(HistorySaver.Instance.AllowSaving);
            s.Stop(); // a second Stop does nothing
            Assert.Equal(2, stopped);
        }
    }
}
